// Stand-in for Android.Text and Android.Text.Style of Mono.Android: input types, text paint and a static layout that wraps text by the paint's measured widths and draws its lines on a canvas.
using System;
using System.Collections.Generic;
using Android.Graphics;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
        TextVariationEmailAddress = 32,
        TextVariationPassword = 128,
        TextFlagCapCharacters = 4096,
        TextFlagCapWords = 8192,
        TextFlagCapSentences = 16384,
        TextFlagAutoCorrect = 32768,
        TextFlagMultiLine = 131072,
        TextFlagNoSuggestions = 524288,
    }

    public interface IInputFilter { }

    public class TextPaint : Paint { }

    public abstract class Layout : Java.Lang.Object
    {
        public enum Alignment
        {
            AlignNormal,
            AlignOpposite,
            AlignCenter,
        }

        public abstract int Width { get; }
        public abstract int Height { get; }
        public abstract int LineCount { get; }

        public abstract void Draw(Canvas canvas);
    }

    public class StaticLayout : Layout
    {
        readonly int width, height;
        readonly float lineHeight;
        readonly List<string> lines = new List<string>();
        readonly TextPaint paint;
        readonly Alignment align;

        /// <summary>
        /// The includepad argument is ignored, and text breaks only at spaces and newlines, so one
        /// word wider than width stays whole on its line, where Android breaks it.
        /// </summary>
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            this.width = width;
            this.paint = paint;
            this.align = align;
            foreach (var paragraph in source.Split('\n'))
            {
                var line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && paint.MeasureText(candidate) > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                        line = candidate;
                }
                lines.Add(line);
            }
            // Line height comes from TextSize here, where Android uses the font's descent minus
            // ascent before applying spacingmult and spacingadd.
            lineHeight = paint.TextSize * spacingmult + spacingadd;
            height = (int)Math.Ceiling(lines.Count * lineHeight);
        }

        public override int Width => width;
        public override int Height => height;
        public override int LineCount => lines.Count;

        public override void Draw(Canvas canvas)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                var free = width - paint.MeasureText(lines[i]);
                canvas.DrawText(lines[i], align == Alignment.AlignCenter ? free / 2 : align == Alignment.AlignOpposite ? free : 0, i * lineHeight - paint.Font.Metrics.Ascent, paint);
            }
        }
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Color color)
        {
            ForegroundColor = color;
        }

        public int ForegroundColor { get; }
    }
}
