/*
 * Stores the public settable members of a subclass as JSON strings in the Xamarin.Forms
 * application properties, together with the public static members of a chosen type. GetSettings
 * finds these members by reflection and wraps each in a Setting with get and set delegates. Load
 * deserializes each stored key back into its member, and Save serializes every member and starts a
 * flush. Prefix must be set before Load or Save so that two instances of the same type use
 * separate keys. Double2 values are stored in their text form through a converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using RalsaRo.Geometry2D;
using Xamarin.Forms;

namespace Common.Models
{
    public class SettingsBase
    {
        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { Converters = { new Double2Converter() } };

        /// <summary>
        /// Type whose public static properties and fields are also stored; when it is null, the
        /// instance's own runtime type is used.
        /// </summary>
        readonly Type staticType;

        public string Prefix { get; set; } = "";

        public SettingsBase(Type type)
        {
            staticType = type;
        }

        public void Load()
        {
            var properties = Application.Current?.Properties;
            if (properties == null)
            {
                return;
            }
            foreach (var setting in GetSettings())
            {
                // A missing key or a value that is not a string leaves the member at its current
                // value.
                if (properties.TryGetValue(GetKey(setting.Member), out object value) && value is string json)
                {
                    // A malformed JSON string is skipped, so one broken entry does not stop the
                    // others from loading.
                    try
                    {
                        setting.Set(JsonConvert.DeserializeObject(json, setting.Type, JsonSettings));
                    }
                    catch (JsonException)
                    {
                    }
                }
            }
        }

        public void Save()
        {
            var application = Application.Current;
            if (application == null)
            {
                return;
            }
            foreach (var setting in GetSettings())
            {
                application.Properties[GetKey(setting.Member)] = JsonConvert.SerializeObject(setting.Get(), JsonSettings);
            }
            // The save is started but not awaited, so Save returns before the properties are
            // written.
            application.SavePropertiesAsync();
        }

        string GetKey(MemberInfo member)
        {
            // The declaring type is used, not the runtime type. With Prefix "A." and a property
            // Zoom declared on MySettings, the key is "A.MySettings.Zoom".
            return Prefix + member.DeclaringType.Name + "." + member.Name;
        }

        IEnumerable<Setting> GetSettings()
        {
            var instanceType = GetType();
            // Leaves out Prefix, which is declared on SettingsBase itself, and any member whose
            // type is a SettingsBase, so nested settings objects are not written into this one.
            return GetSettings(instanceType, BindingFlags.Instance, this)
                .Concat(GetSettings(staticType ?? instanceType, BindingFlags.Static, null))
                .Where(s => s.Member.DeclaringType != typeof(SettingsBase) && !typeof(SettingsBase).IsAssignableFrom(s.Type));
        }

        static IEnumerable<Setting> GetSettings(Type type, BindingFlags kind, object target)
        {
            foreach (var property in type.GetProperties(BindingFlags.Public | kind))
            {
                // Only auto-implemented properties have a backing field with this name, so
                // properties with hand-written accessors are skipped; the property also needs a
                // setter.
                var backingField = property.DeclaringType.GetField("<" + property.Name + ">k__BackingField", BindingFlags.NonPublic | kind);
                if (backingField != null && property.CanWrite)
                {
                    yield return new Setting(property, property.PropertyType, () => property.GetValue(target), v => property.SetValue(target, v));
                }
            }
            // Readonly and const fields are skipped because Load could not assign them.
            foreach (var field in type.GetFields(BindingFlags.Public | kind).Where(f => !f.IsInitOnly && !f.IsLiteral))
            {
                yield return new Setting(field, field.FieldType, () => field.GetValue(target), v => field.SetValue(target, v));
            }
        }

        // Kept in its text form: Double2's members include itself (XY), which JSON cannot follow
        class Double2Converter : JsonConverter<Double2>
        {
            public override Double2 ReadJson(JsonReader reader, Type objectType, Double2 existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return Double2.Parse((string)reader.Value);
            }

            public override void WriteJson(JsonWriter writer, Double2 value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }
        }

        /// <summary>
        /// Pairs a member with its declared type and with delegates bound to the right target, so
        /// Load and Save treat properties and fields alike.
        /// </summary>
        class Setting
        {
            public Setting(MemberInfo member, Type type, Func<object> get, Action<object> set)
            {
                Member = member;
                Type = type;
                Get = get;
                Set = set;
            }

            public MemberInfo Member { get; }
            public Type Type { get; }
            public Func<object> Get { get; }
            public Action<object> Set { get; }
        }
    }
}
