// Stand-in for Android.Text and Android.Text.Style of Mono.Android: input types, text paint and a static layout that wraps text by the stand-in font's widths.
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

        public void Draw(Canvas canvas) { }
    }

    public class StaticLayout : Layout
    {
        readonly int width, height, lines;

        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            this.width = width;
            var count = 0;
            foreach (var paragraph in source.Split('\n'))
            {
                var line = "";
                count++;
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && paint.MeasureText(candidate) > width)
                    {
                        count++;
                        line = word;
                    }
                    else
                        line = candidate;
                }
            }
            lines = count;
            height = (int)Math.Ceiling(count * (paint.TextSize * spacingmult + spacingadd));
        }

        public override int Width => width;
        public override int Height => height;
        public override int LineCount => lines;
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
