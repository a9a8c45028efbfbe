// Part of the Android device stand-in's host: the app's resource table (ids from its Resource class, files and values from the res folder embedded by Android.Resources.targets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Host
{
    /// <summary>
    /// Builds the app's resource table: ids and names come from the nested classes of the Resource
    /// class named by ResourceDesignerAttribute, and files and values come from embedded resources
    /// under android/res/. Layouts, drawables, dimensions and colors are then read from this table
    /// on request.
    /// </summary>
    sealed class AppResources
    {
        internal const string Prefix = "android/res/";
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        static readonly Dictionary<string, string> typeNames = new Dictionary<string, string>
        {
            ["Animation"] = "anim", ["Animator"] = "animator", ["Array"] = "array", ["Attribute"] = "attr", ["Boolean"] = "bool",
            ["Color"] = "color", ["Dimension"] = "dimen", ["Drawable"] = "drawable", ["Font"] = "font", ["Id"] = "id",
            ["Integer"] = "integer", ["Interpolator"] = "interpolator", ["Layout"] = "layout", ["Menu"] = "menu", ["Mipmap"] = "mipmap",
            ["Plurals"] = "plurals", ["Raw"] = "raw", ["String"] = "string", ["Style"] = "style", ["Xml"] = "xml",
        };

        readonly Assembly app;
        readonly Dictionary<int, (string type, string name)> names = new Dictionary<int, (string, string)>();
        readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        readonly Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public AppResources(Assembly app)
        {
            this.app = app;
            var designer = app.GetCustomAttribute<ResourceDesignerAttribute>();
            var resource = designer == null ? null : app.GetType(designer.FullName, true);
            foreach (var nested in resource?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                if (!typeNames.TryGetValue(nested.Name, out var type))
                    continue;
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    names[id] = (type, field.Name);
                    ids[type + "/" + field.Name] = id;
                }
            }
            // Values are read only from the unqualified values folder. For other folders, names
            // load in order of their dash count, so TryAdd keeps the least qualified file. Android
            // instead chooses qualified resources by the device's locale, density and other
            // settings.
            foreach (var file in app.GetManifestResourceNames().Where(n => n.StartsWith(Prefix, StringComparison.Ordinal)).OrderBy(n => n.Count(c => c == '-')))
            {
                var parts = file.Substring(Prefix.Length).Split('/');
                var folder = parts[0];
                if (folder == "values")
                    LoadValues(file);
                else
                    files.TryAdd(folder.Split('-')[0] + "/" + System.IO.Path.GetFileNameWithoutExtension(parts[1]), file);
            }
        }

        void LoadValues(string file)
        {
            foreach (var e in Load(file).Root.Elements())
            {
                var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                values[type + "/" + (string)e.Attribute("name")] = e.Value.Trim();
            }
        }

        XDocument Load(string file)
        {
            using var stream = app.GetManifestResourceStream(file);
            return XDocument.Load(stream);
        }

        public (string type, string name) Name(int id) =>
            names.TryGetValue(id, out var n) ? n : throw new Resources.NotFoundException($"Resource ID #0x{id:x}");

        public int Id(string type, string name) => ids.TryGetValue(type + "/" + name, out var id) ? id : 0;

        /// <summary>The XML file of a layout, drawable or animation resource.</summary>
        public XElement Xml(int id)
        {
            var (type, name) = Name(id);
            return files.TryGetValue(type + "/" + name, out var file) && file.EndsWith(".xml", StringComparison.Ordinal)
                ? Load(file).Root
                : throw new Resources.NotFoundException($"{type}/{name} has no XML file");
        }

        public string Value(int id, string type)
        {
            var n = Name(id);
            return values.TryGetValue(n.type + "/" + n.name, out var v) ? Resolve(v, type) : null;
        }

        string Resolve(string value, string type)
        {
            // Framework references stay as literal text, and ?attr theme references are not
            // resolved at all. Android resolves both.
            if (!value.StartsWith("@", StringComparison.Ordinal) || value.StartsWith("@android:", StringComparison.Ordinal))
                return value;
            var id = Id(value.Substring(1, value.IndexOf('/') - 1), value.Substring(value.IndexOf('/') + 1));
            return id == 0 ? value : Value(id, type);
        }

        public float Dimension(string value, DisplayMetrics metrics)
        {
            value = Resolve(value, "dimen");
            var unit = new string(value.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var number = float.Parse(value.Substring(0, value.Length - unit.Length), CultureInfo.InvariantCulture);
            return unit switch
            {
                "dp" or "dip" => TypedValue.ApplyDimension(ComplexUnitType.Dip, number, metrics),
                "sp" => TypedValue.ApplyDimension(ComplexUnitType.Sp, number, metrics),
                "pt" => TypedValue.ApplyDimension(ComplexUnitType.Pt, number, metrics),
                "in" => TypedValue.ApplyDimension(ComplexUnitType.In, number, metrics),
                "mm" => TypedValue.ApplyDimension(ComplexUnitType.Mm, number, metrics),
                _ => number,
            };
        }

        /// <summary>A color literal (#rgb, #argb, #rrggbb, #aarrggbb), a @color reference or a framework color (transparent for all but black and white).</summary>
        public static int Color(string value, AppResources table)
        {
            value = table.Resolve(value, "color");
            if (value.StartsWith("@android:color/", StringComparison.Ordinal))
                return value.EndsWith("/black") ? Graphics.Color.Black : value.EndsWith("/white") ? Graphics.Color.White : 0;
            var hex = value.TrimStart('#');
            if (hex.Length <= 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            var argb = uint.Parse(hex, NumberStyles.HexNumber);
            return (int)(hex.Length == 6 ? argb | 0xff000000 : argb);
        }

        public Drawable Drawable(int id, Resources resources)
        {
            // Any id in the framework package (top byte 1) becomes a ColorDrawable that is black,
            // white or transparent, even a framework drawable. Android loads such drawables as
            // their real images.
            if ((id >> 24) == 1)
                return new ColorDrawable(new Color(id == Android.Resource.Color.Black ? Graphics.Color.Black : id == Android.Resource.Color.White ? Graphics.Color.White : 0));
            var (type, name) = Name(id);
            if (type == "color")
                return new ColorDrawable(resources.GetColor(id));
            if (!files.TryGetValue(type + "/" + name, out var file))
                throw new Resources.NotFoundException($"{type}/{name}");
            if (!file.EndsWith(".xml", StringComparison.Ordinal))
            {
                using var stream = app.GetManifestResourceStream(file);
                return new BitmapDrawable(resources, BitmapFactory.DecodeStream(stream));
            }
            var root = Load(file).Root;
            if (root.Name.LocalName != "shape")
                return new XmlDrawable(Dimension((string)root.Attribute(AndroidNs + "width") ?? "0", resources.DisplayMetrics), Dimension((string)root.Attribute(AndroidNs + "height") ?? "0", resources.DisplayMetrics));
            var shape = new GradientDrawable();
            shape.SetShape((string)root.Attribute(AndroidNs + "shape") switch { "oval" => ShapeType.Oval, "line" => ShapeType.Line, "ring" => ShapeType.Ring, _ => ShapeType.Rectangle });
            if ((string)root.Element("solid")?.Attribute(AndroidNs + "color") is string solid)
                shape.SetColor(Color(solid, this));
            if ((string)root.Element("corners")?.Attribute(AndroidNs + "radius") is string radius)
                shape.SetCornerRadius(Dimension(radius, resources.DisplayMetrics));
            if (root.Element("stroke") is XElement stroke)
                shape.SetStroke((int)Dimension((string)stroke.Attribute(AndroidNs + "width") ?? "0", resources.DisplayMetrics), Color((string)stroke.Attribute(AndroidNs + "color") ?? "#0000", this));
            return shape;
        }

        /// <summary>A selector, layer list or vector: only its size is kept.</summary>
        sealed class XmlDrawable : Drawable
        {
            readonly int width, height;

            public XmlDrawable(float width, float height)
            {
                this.width = (int)width;
                this.height = (int)height;
            }

            public override int IntrinsicWidth => width;
            public override int IntrinsicHeight => height;
        }
    }
}
