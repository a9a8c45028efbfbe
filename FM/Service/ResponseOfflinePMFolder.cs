/*
 * Offline folder contents: a list of ResponsePMReport reports and a list of photos, each photo
 * held as a string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class ResponseOfflinePMFolder
    {
        public List<ResponsePMReport> Reports { get; set; }        
        public List<String> Photos { get; set; }        
    }
}
