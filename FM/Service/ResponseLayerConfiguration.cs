using System.Collections.Generic;
using System.Reflection;

namespace FM.Service
{
    // The response when requesting layer configuration for Room
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class ResponseLayerConfiguration
    {
        /// <summary>
        /// Top-level fields only. Nested fields sit in each field's Children.
        /// </summary>
        public List<LayerFieldMobile> AllLayerFields { get; set; }
    }
}
