/*
 * Holds one dependency identity string, which the manifest builds from its semicolon-separated
 * DependsOn attribute.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.Utility.AppX
{
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "DependsOn")]
    [DebuggerDisplay("{Identity}")]
    public class AppXSdkDependencyEntry
    {
        [XmlAttribute("Identity")]
        public string Identity { get; set; }
    }
}
