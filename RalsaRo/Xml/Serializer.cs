/*
 * Maps objects to and from XML by reflection over their public instance fields and properties,
 * each stored under the member's own name. Deserialize walks a type's members, takes a default
 * from DataMember settings, and asks GetValue, which picks a parser by member type and recurses
 * through ParseClass and XmlToInstances for nested objects, arrays and lists. Serialize walks
 * members through SerializeProperty. SerializeProperty writes scalars, vectors, bytes, enums and
 * epoch-millisecond timestamps as attributes and nests other classes as child elements, with
 * collection items as Element children and null references marked nil="true". Virtual hooks such
 * as CreateInstance, ExpandValue and ReduceType let a subclass change construction and formats.
 * Missing or unreadable input is mostly reported through ArgumentMissingException or
 * ArgumentParsingException carrying a dotted path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;
using System.Xml.Serialization;
using Double2 = RalsaRo.Geometry2D.Double2;
using RalsaRo.Util;
using System.Reflection;
using System.Globalization;

namespace RalsaRo.Xml
{
    public class Serializer
    {
        /// <summary>
        /// Checked only when writing: while true, int, float and double arrays and lists become one
        /// space-separated attribute. GetValue accepts both that form and the nested-element form
        /// whatever this holds.
        /// </summary>
        private readonly bool numArrayOptimizationEnabled = true;

        /// <summary>
        /// Its message is the dotted path from GetPath to the absent attribute, with "(element)"
        /// appended when a child element was expected.
        /// </summary>
        public class ArgumentMissingException : Exception
        {
            public ArgumentMissingException(string path) : base(path)
            {
            }
        }

        /// <summary>
        /// Its message is the dotted path or host type, followed by the reason the text could not
        /// be turned into the member's type.
        /// </summary>
        public class ArgumentParsingException : Exception
        {
            public ArgumentParsingException(string path) : base(path)
            {
            }
        }

        /// <summary>
        /// Convert.DBNull serves as the "no default" marker passed into GetValue; a plain null is a
        /// real default, so the two must stay distinct.
        /// </summary>
        public static object GetDBNull()
        {
            return Convert.DBNull;
        }

        #region Parsing function

        /// <summary>
        /// Returns the child element, or null when it is optional and absent; with required set,
        /// absence throws unless an empty attribute marks the value as null.
        /// </summary>
        public XElement GetElement(XElement parent, string name, bool required = true)
        {
            // An empty attribute with the same name stands for a null element.
            var e = parent.Element(name);
            // The empty-attribute check runs only when no child element exists, so an element wins
            // over an attribute of the same name.
            if (e == null && parent.Attribute(name) != null && parent.Attribute(name).Value == "")
            {
                return null;
            }

            if (required && e == null)
            {
                throw new ArgumentMissingException(GetPath(parent, name) + "(element)");
            }

            return e;
        }

        /// <summary>
        /// The default is used only when the attribute is absent; an empty attribute returns an
        /// empty string, not the default.
        /// </summary>
        public string GetString(XElement element, string key, string defvalue)
        {
            var attr = GetAttr(element, key, false);
            return attr == null ? defvalue : attr.Value;
        }

        /// <summary>
        /// Required form: a missing attribute throws ArgumentMissingException with the element's
        /// path.
        /// </summary>
        public string GetString(XElement element, string key)
        {
            return GetAttr(element, key).Value;
        }

        /// <summary>
        /// A non-null default is turned into text and handed to GetString as the fallback, so a
        /// missing attribute parses the default back; with no default the attribute is required.
        /// Only FormatException is wrapped, and parsing uses the current culture.
        /// </summary>
        public long GetLong(XElement element, string key, long? defvalue = null)
        {
            try
            {
                return long.Parse(defvalue == null ? GetString(element, key) : GetString(element, key, "" + defvalue.Value));
            }
            catch (FormatException e)
            {
                throw new ArgumentParsingException(GetPath(element, key) + ": " + e.Message);
            }
        }

        /// <summary>
        /// Same default handling as GetLong, for 32-bit values.
        /// </summary>
        public int GetInt(XElement element, string key, int? defvalue = null)
        {
            try
            {
                return int.Parse(defvalue == null ? GetString(element, key) : GetString(element, key, "" + defvalue.Value));
            }
            catch (FormatException e)
            {
                throw new ArgumentParsingException(GetPath(element, key) + ": " + e.Message);
            }
        }

        /// <summary>
        /// Same scheme as GetLong; GetValue uses this one for long and long? members.
        /// </summary>
        public long GetInt64(XElement element, string key, long? defvalue = null)
        {
            try
            {
                return long.Parse(defvalue == null ? GetString(element, key) : GetString(element, key, "" + defvalue.Value));
            }
            catch (FormatException e)
            {
                throw new ArgumentParsingException(GetPath(element, key) + ": " + e.Message);
            }
        }

        /// <summary>
        /// The attribute is required, and any value not above zero comes back as null: "5" gives 5,
        /// while "0" or "-3" give null.
        /// </summary>
        public int? GetIntNullable(XElement element, string key)
        {
            try
            {
                var i = int.Parse(GetString(element, key));
                return i > 0 ? (int?)i : null;
            }
            catch (FormatException e)
            {
                throw new ArgumentParsingException(GetPath(element, key) + ": " + e.Message);
            }
        }

        /// <summary>
        /// Same default handling as GetLong; GetValue routes uint and uint? members here.
        /// </summary>
        public uint GetUInt(XElement element, string key, uint? defvalue = null)
        {
            try
            {
                return uint.Parse(defvalue == null ? GetString(element, key) : GetString(element, key, "" + defvalue.Value));
            }
            catch (FormatException e)
            {
                throw new ArgumentParsingException(GetPath(element, key) + ": " + e.Message);
            }
        }

        /// <summary>
        /// Timestamps are milliseconds since the Unix epoch in UTC. An absent attribute returns
        /// defaultValue, "0" returns null, and "86400000" returns one day after the epoch.
        /// </summary>
        public DateTime? GetDateTimeNullable(XElement input, string name, DateTime? defaultValue = null)
        {
            if (GetAttr(input, name, false) == null)
                return defaultValue;
            var milliseconds = GetLong(input, name);
            return milliseconds == 0 ? (DateTime?)null : new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
        }

        /// <summary>
        /// Both an absent attribute and a stored 0 count as missing here, since GetDateTimeNullable
        /// maps each of them to null.
        /// </summary>
        public DateTime GetDateTime(XElement input, string name)
        {
            var date = GetDateTimeNullable(input, name);
            if (date == null)
                throw new ArgumentParsingException(GetPath(input, name) + ": missing argumenet");

            return date.Value;
        }

        /// <summary>
        /// Both the attribute and the default's text use the invariant culture, so "1.5" reads as
        /// 1.5 on any machine and a default survives the round trip through text.
        /// </summary>
        public double GetDouble(XElement element, string key, double? defvalue = null)
        {
            try
            {
                return
                    double.Parse(defvalue == null
                        ? GetString(element, key)
                        : GetString(element, key, defvalue.Value.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new ArgumentParsingException(GetPath(element, key) + ": " + e.Message);
            }
        }

        /// <summary>
        /// The attribute is required; a stored NaN comes back as null, while any other number is
        /// returned as is.
        /// </summary>
        public double? GetDoubleNullable(XElement element, string key)
        {
            try
            {
                var i = double.Parse(GetString(element, key), CultureInfo.InvariantCulture);
                return !double.IsNaN(i) ? (double?)i : null;
            }
            catch (FormatException e)
            {
                throw new ArgumentParsingException(GetPath(element, key) + ": " + e.Message);
            }
        }


        /// <summary>
        /// Accepts "1", "0", "true" and "false" in any letter case. A default becomes "True" or
        /// "False" and is lowered before the same checks. Anything else, including an empty
        /// attribute, throws.
        /// </summary>
        public bool GetBool(XElement element, string key, bool? defvalue = null)
        {
            var val = defvalue == null
                ? GetString(element, key)
                : GetString(element, key, "" + defvalue.Value);

            val = val?.ToLower();
            if (val == "1" || val == bool.TrueString.ToLower())
                return true;
            if (val == "0" || val == bool.FalseString.ToLower())
                return false;
            throw new ArgumentParsingException(GetPath(element, key) + ": not a valid boolean value");
        }

        /// <summary>
        /// Read the string and interpret it as specified Enum type
        /// </summary>
        public T GetEnum<T>(XElement element, string key)
        {
            // ParseEnum accepts a plain name or number as well as the "number:name" form the
            // writer produces.
            var str = GetString(element, key);
            return (T)ParseEnum(typeof(T), str);
        }

        /// <summary>
        /// The attribute is required only when no default is given. An empty value means a null
        /// array, and the "===" marker written by WriteBytes means a zero-length one. Everything
        /// else is Base64, and any decoding error is wrapped with the path.
        /// </summary>
        public virtual byte[] GetBytes(XElement element, string key, byte[] defvalue = null)
        {
            var attr = GetAttr(element, key, defvalue == null);
            if (attr == null)
                return defvalue;
            try
            {
                if (attr.Value == "")
                    return null;
                if (attr.Value == "===")
                    return new byte[0];

                return Convert.FromBase64String(attr.Value);
            }
            catch (Exception e)
            {
                throw new ArgumentParsingException(GetPath(element, key) + ": " + e.Message);
            }
        }

        public virtual Stream GetStream(XElement element, string key, Stream defvalue = null)
        {
            // Passing no default makes the attribute required, so defvalue is returned only for an
            // empty attribute, never for a missing one.
            var bytes = GetBytes(element, key, null);
            if (bytes == null)
                return defvalue;
            return new MemoryStream(bytes);
        }


        /// <summary>
        /// Any exception from parseFunc, not just FormatException, is rethrown as
        /// ArgumentParsingException carrying the path; GetValue relies on this for the vector and
        /// matrix types.
        /// </summary>
        private T GenericParse<T>(XElement element, string key, Func<string, T> parseFunc)
        {
            try
            {
                return parseFunc(GetString(element, key));
            }
            catch (Exception e)
            {
                throw new ArgumentParsingException(GetPath(element, key) + ": " + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Prepends each ancestor's name up to, but not including, the root. For key "Fov" on a
        /// Camera element under a root Scene, the loop adds "Camera" once and stops at Scene,
        /// giving "Camera.Fov".
        /// </summary>
        protected static string GetPath(XElement element, string key)
        {
            var path = key;
            while (element.Parent != null)
            {
                path = element.Name + "." + path;
                element = element.Parent;
            }
            return path;
        }

        /// <summary>
        /// Optional lookups return null for a missing attribute; required ones throw
        /// ArgumentMissingException.
        /// </summary>
        protected static XAttribute GetAttr(XElement element, string key, bool required = true)
        {
            var attr = element.Attribute(key);
            if (required && attr == null)
                throw new ArgumentMissingException(GetPath(element, key));
            return attr;
        }

        #region object serializaiton

        /// <summary>
        /// Opportunity to change value of type to support some new formats
        /// </summary>
        public virtual object ExpandValue(Type propertyType, object value)
        {
            // GetValue passes defaults and parsed numbers through this hook; strings, booleans,
            // bytes, dates, vectors, enums and nested classes bypass it.
            return value;
        }

        /// <summary>
        /// Only these nine nullable types read an empty attribute as null in GetValue; every other
        /// type handles an empty attribute in its own branch.
        /// </summary>
        protected bool IsNullableType(Type type)
        {
            return type == typeof(int?) || type == typeof(uint?) || type == typeof(long?) || type == typeof(ulong?) || type == typeof(double?) || type == typeof(float?) || type == typeof(DateTime?) || type == typeof(DateTimeOffset?) || type == typeof(bool?);
        }

        /// <summary>
        /// Chooses a parser from the member type. Scalars, dates, vectors and enums come from the
        /// attribute called name. Classes come from a child element of that name, or, for numeric
        /// arrays and lists, from a space-separated attribute. hostobjectname only labels error
        /// messages.
        /// </summary>
        public object GetValue(Type type, string name, object defaultvalue, XElement input, string hostobjectname)
        {
            // Any value except the DBNull marker is a usable default, null included, so an
            // optional member whose default is null reads as null when absent.
            var hasdef = defaultvalue == null || !GetDBNull().Equals(defaultvalue);
            var attr = GetAttr(input, name, false);
            if (attr != null && attr.Value == "" && IsNullableType(type))
                return null;

            // The default applies only when neither an attribute nor a child element carries the
            // name. Without a default, most type branches below then throw for the missing value,
            // while a Guid becomes Guid.Empty.
            if (hasdef && attr == null && input.Element(name) == null)
                return ExpandValue(type, defaultvalue);
                
            if (type == typeof(string))
                return GetString(input, name);

            // Nullable bool also goes to GetBool; an empty attribute never gets this far because
            // the nullable check above has already returned null.
            if (type == typeof(bool) || type == typeof(bool?))
                return GetBool(input, name);

            if (type == typeof(byte[]))
                return GetBytes(input, name);

            if (type == typeof(Stream))
                return GetStream(input, name);

            if (type == typeof(uint) || type == typeof(uint?))
                return ExpandValue(type, GetUInt(input, name));

            if (type == typeof(int) || type == typeof(int?))
                return ExpandValue(type, GetInt(input, name));

            if (type == typeof(long) || type == typeof(long?))
                return ExpandValue(type, GetInt64(input, name));

            if (type == typeof(double) || type == typeof(double?))
                return ExpandValue(type, GetDouble(input, name));

            // Parsed as a double with the invariant culture, then narrowed to float.
            if (type == typeof(float) || type == typeof(float?))
                return ExpandValue(type, (float)GetDouble(input, name));

            // Milliseconds since the Unix epoch. A stored 0 is null for DateTime? but the epoch
            // itself for DateTime. The result is always UTC and skips ExpandValue.
            if (type == typeof(DateTime?) || type == typeof(DateTime))
            {
                var datemillis = GetLong(input, name);
                if (type == typeof(DateTime?) && datemillis == 0)
                    return null;
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(datemillis);
            }

            // Same millisecond encoding, with a zero UTC offset.
            if (type == typeof(DateTimeOffset?) || type == typeof(DateTimeOffset))
            {
                var datemillis = GetLong(input, name);
                if (type == typeof(DateTimeOffset?) && datemillis == 0)
                    return null; 
                return new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.FromHours(0)).AddMilliseconds(datemillis);
            }

            if (type == typeof(Double2))
            {
                // Each vector and matrix type parses its own text; failures are wrapped by
                // GenericParse.
                return GenericParse<Double2>(input, name, Double2.Parse);
            }

            if (type == typeof(Float2))
            {
                return GenericParse<Float2>(input, name, Float2.Parse);
            }

            if (type == typeof(Double3))
            {
                return GenericParse<Double3>(input, name, Double3.Parse);
            }

            if (type == typeof(Float3))
            {
                return GenericParse<Float3>(input, name, Float3.Parse);
            }

            if (type == typeof(Double4))
            {
                return GenericParse<Double4>(input, name, Double4.Parse);
            }

            if (type == typeof(Float4))
            {
                return GenericParse<Float4>(input, name, Float4.Parse);
            }

            if (type == typeof(Double4x4))
            {
                return GenericParse<Double4x4>(input, name, Double4x4.Parse);
            }
            
            // The raw child element is handed over without conversion.
            if (type == typeof(XElement))
                return GetElement(input, name);

            if (type == typeof(Guid))
            {
                // An empty or absent attribute yields Guid.Empty instead of an error; any other
                // text goes to the Guid constructor.
                var guid = GetString(input, name, "");
                return guid == null || guid == "" ? Guid.Empty : new Guid(guid);
            }

            // String was handled earlier, so this covers arrays, lists and other reference types.
            // The element form is tried first, so a child element wins over a numeric attribute of
            // the same name.
            if (type.IsClass)
            {
                //Most classes are contained in an XML elnemt with the same name.
                if (input.Elements(name).Any())
                    return ParseClass(type, name, input, hostobjectname, hasdef);
                //Arrays and lists of numbers are optimized down to a space separated list directly.
                if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var innerType = type.IsArray ? type.GetElementType() : type.GetGenericTypeArguments();
                    // The attribute is required here. Blank text yields an empty collection, and
                    // an element type other than int, float or double falls through to the
                    // exception below.
                    var value = GetString(input, name);
                    if (innerType == typeof(int))
                    return ParseNumArray(value, int.Parse, type.IsArray);

                    if (innerType == typeof(float))
                        return ParseNumArray(value, float.Parse, type.IsArray);
                    
                    if (innerType == typeof(double))
                        return ParseNumArray(value, double.Parse, type.IsArray);
                }
                throw new ArgumentParsingException("Unhandled class " + type + " in " + hostobjectname);
            }
            // An empty attribute is read as "0", which Enum.Parse takes as the numeric value zero.
            if (type.IsEnum)
            {
                var enumString = GetString(input, name);
                if (enumString == "")
                    enumString = "0";
                return ParseEnum(type, enumString);
            }

            // Value types with no branch here, such as decimal or a custom struct, end up in this
            // exception.
            throw new ArgumentParsingException("Unknown type " + type + " in " + hostobjectname);
        }


        /// <summary>
        /// Splits on single spaces, the separator the writer joins with, and parses each token with
        /// the invariant culture. "1 2 3" becomes {1, 2, 3}, as an array or a List depending on
        /// isArray. Null, empty or whitespace-only text gives an empty collection.
        /// </summary>
        static IList<T> ParseNumArray<T>(string value, Func<string,CultureInfo, T> parseFunc, bool isArray)
        {
            IEnumerable<T> ret = string.IsNullOrWhiteSpace(value) ? new List<T>() : value.Split(' ').Select(x => parseFunc(x, CultureInfo.InvariantCulture));
            if (isArray)
                return ret.ToArray();
            else
                return ret.ToList();
        }

        /// <summary>
        /// The element is required only when the member has no default, and nil="true" in any
        /// letter case yields null. Arrays are sized by the number of child elements and filled in
        /// document order, and lists are filled by Add. Any other class is built empty and its
        /// members are read by Deserialize.
        /// </summary>
        private object ParseClass(Type type, string name, XElement input, string hostobjectname, bool hasdef)
        {
            var e = GetElement(input, name, !hasdef);

            if (e == null || e.Attribute("nil") != null && e.Attribute("nil").Value.ToLower() == "true")
                return null;

            // Arrays receive their length, the child count, as the single constructor argument;
            // other types are built without arguments.
            var @object = type.IsArray ? CreateInstance(type, e.Elements().Count()) : CreateInstance(type);
            // Guards against a CreateInstance override that declines to build the type.
            if (@object == null)
                throw new ArgumentParsingException("Can not construct " + type + " in " + hostobjectname);
            if (type.IsArray)
            {
                var innerType = type.GetElementType();
                IList array = (IList)@object;
                var i = 0;
                // Every child element counts as an item whatever its name, matching the "Element"
                // children that SerializeArray writes.
                foreach (var o in XmlToInstances(e.Elements(), innerType, name))
                {
                    array[i] = o;
                    i++;
                }
            }
            else
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var innerType = type.GetGenericTypeArguments();
                    IList array = (IList)@object;
                    foreach (var o in XmlToInstances(e.Elements(), innerType, name))
                    {
                        array.Add(o);
                    }
                }
                else
                {
                    Deserialize(e, @object, type);
                }
            }
            return @object;
        }


        /// <summary>
        /// Yields lazily, one value per child element. Class items other than string are created
        /// from innerType and filled by Deserialize, or are null for nil="true". Strings, value
        /// types and enums come from each child's "value" attribute with no default, so a missing
        /// one throws. name is passed on only as the host label for errors.
        /// </summary>
        private IEnumerable<object> XmlToInstances(IEnumerable<XElement> list, Type innerType, string name)
        {
            foreach (var el in list)
            {
                if (innerType.IsClass && innerType != typeof(string))
                {
                    if (el.Attribute("nil") != null && el.Attribute("nil").Value.ToLower() == "true")
                    {
                        yield return null;
                        continue;
                    }
                    // The declared item type is built, not a subtype, because the element records
                    // no type; a CreateInstance override can substitute another.
                    var obj = CreateInstance(innerType);
                    Deserialize(el, obj, innerType);
                    yield return obj;
                }
                else
                    yield return GetValue(innerType, "value", GetDBNull(), el, name);
            }
        }

        protected object ParseEnum(Type type, string enumString)
        {
            //We support weird format "numeric value":"string value", we try the latter first and then the numeric
            if (enumString.IndexOf(":", StringComparison.Ordinal) > 0)
            {
                // For "2:Gone" where Gone is not a member, the case-sensitive name check fails and
                // the value 2 is used. For "2:Red" with Red defined, the name wins even if 2 is
                // another member's value.
                var arr = enumString.Split(':');
                if (Enum.IsDefined(type, arr[1]))
                    return Enum.Parse(type, arr[1], true);
                return Enum.ToObject(type, int.Parse(arr[0]));
            }
            // Without a colon, a name in any letter case or a plain number is accepted.
            return Enum.Parse(type, enumString, true);
        }

        /// <summary>
        /// Starts from the DBNull marker, meaning required, and members without DataMember stay
        /// required. A DataMember with IsRequired false, its default setting, makes the member
        /// optional, with its current value on output as the default. Deserialize asks before
        /// assigning, so that is the value the constructor or initializer left.
        /// </summary>
        protected object GetDefaultvalue(MemberInfo mi, object output)
        {
            var defaultvalue = GetDBNull();
            var datamembers = mi.GetCustomAttributes(typeof(DataMemberAttribute), true);
            foreach (DataMemberAttribute dmi in datamembers)
                if (!dmi.IsRequired)
                    defaultvalue = mi is FieldInfo
                            ? ((FieldInfo)mi).GetValue(output)
                            : ((PropertyInfo)mi).GetValue(output, null);
            return defaultvalue;
        }


        public void Deserialize(XElement input, object output)
        {
            // Members are taken from the object's runtime type.
            Deserialize(input, output, output.GetType());
        }

        /// <summary>
        /// Reads public instance fields, then properties that can be both read and written, each
        /// from the attribute or child element bearing the member's name. Every member is assigned,
        /// so an absent optional member receives its own earlier value back, passed through
        /// ExpandValue. ExtensionDataObject members are skipped.
        /// </summary>
        public void Deserialize(XElement input, object output, Type outputtype)
        {
            foreach (var fi in outputtype.GetPublicNonStaticFields())
            {
                if (fi.FieldType.FullName == "System.Runtime.Serialization.ExtensionDataObject")
                    continue;
                fi.SetValue(output, GetValue(fi.FieldType, fi.Name, GetDefaultvalue(fi, output), input, outputtype.ToString()));
            }

            foreach (var pi in outputtype.GetPublicNonStaticProperties())
            {
                if (!pi.CanWrite || !pi.CanRead)
                    continue;
                if (pi.PropertyType.FullName == "System.Runtime.Serialization.ExtensionDataObject")
                    continue;
                pi.SetValue(output, GetValue(pi.PropertyType, pi.Name, GetDefaultvalue(pi, output), input, outputtype.ToString()), null);
            }
            
        }

        public T Deserialize<T>(XElement input) where T : new()
        {
            // CreateInstance is used despite the new() constraint so that an override can
            // substitute the object; members are still read as declared by T.
            var output = (T)CreateInstance(typeof(T));
            Deserialize(input, output, typeof(T));
            return output;
        }

        /// <summary>
        /// Allow change of type being constructed. So the type is the name of the XML element, and Constrcut type is the actual type
        /// </summary>
        public virtual object CreateInstance(Type type, params object[] argsObjects)
        {
            // Needs a public constructor matching the arguments: a parameterless one for ordinary
            // classes, or the length for arrays.
            return Activator.CreateInstance(type, argsObjects);
        }

        #endregion

        #region Seralization

        /// <summary>
        /// Called by SerializeProperty before it dispatches on type. The base version does nothing,
        /// and an override may swap both the type and the value so the pair falls into a handled
        /// branch.
        /// </summary>
        public virtual void ReduceType(ref Type propertyType, ref object value)
        {
        }

        protected virtual void WriteBytes(XElement node, string attributeName, byte[] bytes)
        {
            // A zero-length array becomes the "===" marker so that GetBytes can tell it apart from
            // the empty attribute that stands for null.
            node.SetAttributeValue(attributeName, (bytes.Length == 0 ? "===" : Convert.ToBase64String(bytes)));
        }


        /// <summary>
        /// Writes one Element child per item under output. Class items other than string are
        /// written by Serialize, with nil="true" for null; other items get their value as a "value"
        /// attribute through SerializeProperty. This is the layout XmlToInstances reads back, and
        /// the method returns true even for an empty collection.
        /// </summary>
        public bool SerializeArray(Type propertyType, object value, XElement output, Type baseType)
        {
            var innerType = propertyType.IsArray ? propertyType.GetElementType() : propertyType.GetGenericTypeArguments();
            foreach (var item in (IList)value)
            {
                if (innerType.IsClass && innerType != typeof(string) && innerType != typeof(DateTime)&& innerType != typeof(DateTimeOffset))
                    output.Add(item == null ? new XElement("Element", new XAttribute("nil", "true")) : Serialize(item, "Element"));
                else
                {
                    var element = new XElement("Element");
                    output.Add(element);
                    SerializeProperty(innerType, "value", item, element, baseType);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes one member onto output and returns true; it returns false only for
        /// ExtensionDataObject members, and unsupported value types throw.
        /// </summary>
        public bool SerializeProperty(Type propertyType, string propertyName, object value, XElement output, Type baseType)
        {
            if (propertyType.FullName == "System.Runtime.Serialization.ExtensionDataObject")
                return false;

            // A null value keeps the type object, which is a class, so it is written below as a
            // nil element.
            if (propertyType == typeof(object) && value != null)
                propertyType = value.GetType(); // Tunneling => might give errors.

            // The hook may replace the type and value before the attribute forms below are chosen.
            ReduceType(ref propertyType, ref value);

            // Scalars become attributes through ToString, with null written as an empty attribute:
            // nullable numbers read back as null, but a null string reads back as an empty string.
            // Doubles and floats use the invariant culture. Dates are whole milliseconds since the
            // Unix epoch, truncated, with the DateTime's Kind ignored. Enums become "number:name",
            // such as "2:Red", which ParseEnum reads.
            if (new List<Type> { typeof(int), typeof(long), typeof(bool), typeof(string), typeof(uint), typeof(Guid), typeof(int?), typeof(long?), typeof(bool?), typeof(uint?), typeof(Float2), typeof(Float3), typeof(Float4), typeof(Double2), typeof(Double3), typeof(Double4), typeof(Double4x4) }.Contains(propertyType))
                output.SetAttributeValue(propertyName, (value == null ? "" : value.ToString()));

            else if (propertyType == typeof(double) || propertyType == typeof(double?))
                output.SetAttributeValue(propertyName, (value == null ? "" : ((double)value).ToString(CultureInfo.InvariantCulture)));
            else if (propertyType == typeof(float) || propertyType == typeof(float?))
                output.SetAttributeValue(propertyName, (value == null ? "" : ((float)value).ToString(CultureInfo.InvariantCulture)));

            else if (propertyType == typeof(DateTime?) || propertyType == typeof(DateTime))
                output.SetAttributeValue(propertyName, (value == null ? "" : ((long)((DateTime)value).Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString()));
            else if (propertyType == typeof(DateTimeOffset?) || propertyType == typeof(DateTimeOffset))
                output.SetAttributeValue(propertyName, (value == null ? "" : ((long)((DateTimeOffset)value).Subtract(new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalMilliseconds).ToString()));
            
            // Write enum values with numeric value for backwards compatibility
            else if (propertyType.IsEnum)
                output.SetAttributeValue(propertyName, "" + (int)value + ":" + value);
            else if (propertyType == typeof(byte[]))
            {
                // A null array becomes an empty attribute, which GetBytes reads back as null.
                if (value == null)
                    output.SetAttributeValue(propertyName, "");
                else
                    WriteBytes(output, propertyName, (byte[])value);
            }
            else
            {
                // Null references become an empty element named after the member with nil="true",
                // which ParseClass turns back into null.
                if ((propertyType.IsArray || propertyType.IsClass) && value == null)
                {
                    var obj = new XElement(propertyName);
                    obj.SetAttributeValue("nil", "true");
                    output.Add(obj);
                }
                else
                {
                    // Value types that matched no branch above, such as decimal, reach the throw
                    // below.
                    if (propertyType.IsClass)
                    {
                        bool numArraySerialized = false;
                        if (numArrayOptimizationEnabled)
                        {
                            // int, float and double arrays and lists are flattened into one
                            // attribute, for example {1, 2, 3} as "1 2 3". An empty one becomes
                            // "", which reads back as an empty collection. Other element types
                            // keep the nested form.
                            if (propertyType.IsArray || propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(List<>))
                            {
                                var innerType = propertyType.IsArray ? propertyType.GetElementType() : propertyType.GetGenericTypeArguments();
                                string collString = null;
                                if (innerType == typeof(int))
                                    collString = value == null ? "" : String.Join(" ", ((IList<int>)value).Select(x => x.ToString(CultureInfo.InvariantCulture)));
                                else if (innerType == typeof(float))
                                    collString = value == null ? "" : String.Join(" ", ((IList<float>)value).Select(x => x.ToString(CultureInfo.InvariantCulture)));
                                else if (innerType == typeof(double))
                                    collString = value == null ? "" : String.Join(" ", ((IList<double>)value).Select(x => x.ToString(CultureInfo.InvariantCulture)));

                                if (collString != null)
                                {
                                    numArraySerialized = true;
                                    output.SetAttributeValue(propertyName, collString);
                                }
                            }
                        }

                        // Other classes, arrays and lists nest as a child element named after the
                        // member; Serialize hands collections on to SerializeArray.
                        if (!numArraySerialized)
                            output.Add(Serialize(value, propertyName));
                    }
                    else
                        throw new Exception("Unsupported serialization type " + propertyType + " in " + baseType);
                }
            }
            return true;
        }


        public XElement Serialize(object o, string elementname)
        {
            // The element is named by the caller rather than after the object's type.
            return Serialize(o, new XElement(elementname));
        }

        /// <summary>
        /// With no element given, the root is named after the runtime type with backticks dropped,
        /// so a List&lt;int&gt; gives "List1". Top-level arrays and lists become Element children.
        /// Otherwise readable properties, then fields, are written; read-only properties are
        /// written even though Deserialize skips them.
        /// </summary>
        public XElement Serialize(object o, XElement output = null)
        {
            // Create new output element, if none are given
            if (output == null)
                output = new XElement(o.GetType().Name.Replace("`", ""));

            Type type = o.GetType();
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                SerializeArray(type, o, output, null);
                return output;
            }
            
            bool ok = false;
            foreach (var pi in o.GetType().GetPublicNonStaticProperties())
            {
                if (!pi.CanRead)
                    continue;
                if (SerializeProperty(pi.PropertyType, pi.Name, pi.GetValue(o, null), output, o.GetType()))
                    ok = true;
            }
            foreach (var fi in o.GetType().GetPublicNonStaticFields())
            {
                if (SerializeProperty(fi.FieldType, fi.Name, fi.GetValue(o), output, o.GetType()))
                    ok = true;
            }
            // ok stays false only when the type has no members or every member is an
            // ExtensionDataObject.
            if (!ok)
                throw new Exception("No properties!? in " + o.GetType());
            return output;
        }

        #endregion
    }
}
