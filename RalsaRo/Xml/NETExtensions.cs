/*
 * Exposes Type reflection queries as extension methods, letting code in this namespace call them
 * through one method-style surface.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace RalsaRo.Xml
{
    internal static class NETExtensions
    {
        public static bool IsClass(this Type type)
        {
            return type.IsClass;
        }
        public static bool IsGenericType(this Type type)
        {
            return type.IsGenericType;
        }
        public static bool IsEnum(this Type type)
        {
            return type.IsEnum;
        }
        public static bool IsArray(this Type type)
        {
            return type.IsArray;
        }
        public static bool IsPublic(this Type type)
        {
            return type.IsPublic;
        }
        public static Type GetGenericTypeArguments(this Type type)
        {
            // Returns only the first generic argument, e.g. int for List<int>; a non-generic type
            // yields an empty array, so indexing it throws.
            return type.GetGenericArguments()[0];
        }
        public static IEnumerable<PropertyInfo> GetPublicNonStaticProperties(this Type type)
        {
            // Includes inherited public instance properties; static and non-public ones are left
            // out.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        }
        public static IEnumerable<FieldInfo> GetPublicNonStaticFields(this Type type)
        {
            // Same filter as for properties, applied to fields.
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
