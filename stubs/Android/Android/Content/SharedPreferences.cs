// Stand-in for Android's SharedPreferences (Android.Content.ISharedPreferences, Android.Preferences.PreferenceManager): a key/value map written to the app's shared_prefs folder as Android does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
    }

    public interface ISharedPreferencesEditor
    {
        void Apply();
        ISharedPreferencesEditor Clear();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        ISharedPreferencesEditor Remove(string key);
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly string path;
        readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public SharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                string key = (string)e.Attribute("name"), value = (string)e.Attribute("value");
                map[key] = e.Name.LocalName switch
                {
                    "string" => e.Value,
                    "boolean" => bool.Parse(value),
                    "int" => int.Parse(value, CultureInfo.InvariantCulture),
                    "long" => long.Parse(value, CultureInfo.InvariantCulture),
                    "float" => float.Parse(value, CultureInfo.InvariantCulture),
                    "set" => e.Elements().Select(s => s.Value).ToList(),
                    _ => throw new InvalidDataException("Unknown preference type " + e.Name),
                };
            }
        }

        public IDictionary<string, object> All { get { lock (map) return new Dictionary<string, object>(map); } }

        public bool Contains(string key) { lock (map) return map.ContainsKey(key); }

        T Get<T>(string key, T defValue)
        {
            lock (map)
            {
                if (!map.TryGetValue(key, out var value))
                    return defValue;
                if (value is T t)
                    return t;
                throw new InvalidCastException($"{key} is a {value.GetType().Name}, not a {typeof(T).Name}");
            }
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public float GetFloat(string key, float defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);
        public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Get<List<string>>(key, null)?.ToList() ?? defValues;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Write()
        {
            var root = new XElement("map", map.Select(kv => kv.Value switch
            {
                string s => new XElement("string", new XAttribute("name", kv.Key), s),
                List<string> set => new XElement("set", new XAttribute("name", kv.Key), set.Select(s => new XElement("string", s))),
                _ => new XElement(TypeName(kv.Value), new XAttribute("name", kv.Key), new XAttribute("value", Convert.ToString(kv.Value, CultureInfo.InvariantCulture).ToLowerInvariant())),
            }));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".bak";
            new XDocument(root).Save(temp);
            File.Move(temp, path, true);
        }

        static string TypeName(object value) => value switch
        {
            bool => "boolean",
            int => "int",
            long => "long",
            _ => "float",
        };

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            readonly object removed = new object();
            bool clear;

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value ?? removed;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values?.ToList());
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            public bool Commit()
            {
                lock (prefs.map)
                {
                    if (clear)
                        prefs.map.Clear();
                    foreach (var kv in changes)
                    {
                        if (kv.Value == removed)
                            prefs.map.Remove(kv.Key);
                        else
                            prefs.map[kv.Key] = kv.Value;
                    }
                    prefs.Write();
                }
                // This always returns true and lets a failed write throw; Android's commit returns
                // false when the write fails.
                return true;
            }

            /// <summary>
            /// This writes to disk before returning, unlike Android, where apply updates the map at
            /// once and writes the file in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
    }
}
