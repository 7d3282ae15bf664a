/*
 * Holds one Registration element of the SDK manifest, mapping its Type and Implementation
 * attributes to strings for XmlSerializer.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.Utility.AppX
{
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "Registration")]
    [DebuggerDisplay("{Implementation}")]
    public class AppXSdkRegistrationEntry
    {
        [XmlAttribute("Type")]
        public string Type { get; set; }
        [XmlAttribute("Implementation")]
        public string Implementation { get; set; }
    }
}
