/*
 * Wraps raw photo bytes in one Data property; null unless set.
 */
using System;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class MobilePhoto
    {
        public Byte[] Data { get; set; }
    }
}
