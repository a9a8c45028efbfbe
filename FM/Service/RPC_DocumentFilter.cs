/*
 * One document filter condition: the attribute to filter on and its value, given as text in Value
 * or as a number in IntegerValue, which is 0 when absent.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class RPC_DocumentFilter
    {
        public string Value { get; set; }
        [DataMember(IsRequired = false)]
        public int IntegerValue { get; set; }
        public AttributeNameEnum Attribute { get; set; }
    }
}
