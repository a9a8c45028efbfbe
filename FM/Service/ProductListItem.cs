/*
 * A product list row with MasterID, title and detail texts, and a Warranty integer.
 */
using System;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class ProductListItem
    {
        public int MasterID { get; set; }
        public String Title { get; set; }
        public String Detail { get; set; }
        public int Warranty { get; set; }
    }
}
