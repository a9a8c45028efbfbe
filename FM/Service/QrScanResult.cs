/*
 * Result of a QR scan: a list of QrActionEnum actions and the help desk object information.
 */
using System.Collections.Generic;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class QrScanResult
    {
        public List<QrActionEnum> Actions { get; set; }
        public HelpdeskObjectInfo HelpdeskObject { get; set; }
    }
}
