/*
 * Two flags for a classification: whether warranty is shown and whether product is shown.
 */
using System;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class RPC_ClassificationSettings
    {
        public Boolean ShowWarranty { get; set; }
        public Boolean ShowProduct { get; set; }
    }
}
