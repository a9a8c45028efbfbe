using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Common.Models
{
    /// <summary>
    /// Settings kept in the application's properties: every public property with a setter, of the object itself and the
    /// static ones of the type given, each stored as JSON under the prefix, the type name and the property name.
    /// </summary>
    public class SettingsBase
    {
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
            foreach (var (property, target) in GetSettings())
            {
                if (properties.TryGetValue(GetKey(property), out object value) && value is string json)
                {
                    try
                    {
                        property.SetValue(target, JsonConvert.DeserializeObject(json, property.PropertyType));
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
            foreach (var (property, target) in GetSettings())
            {
                application.Properties[GetKey(property)] = JsonConvert.SerializeObject(property.GetValue(target));
            }
            application.SavePropertiesAsync();
        }

        string GetKey(PropertyInfo property)
        {
            return Prefix + property.DeclaringType.Name + "." + property.Name;
        }

        System.Collections.Generic.IEnumerable<(PropertyInfo, object)> GetSettings()
        {
            var instanceProperties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.DeclaringType != typeof(SettingsBase))
                .Select(p => (p, (object)this));
            var staticProperties = (staticType ?? GetType()).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.CanRead && p.CanWrite)
                .Select(p => (p, (object)null));
            return instanceProperties.Concat(staticProperties);
        }
    }
}
