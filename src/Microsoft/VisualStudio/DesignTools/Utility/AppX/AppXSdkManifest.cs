/*
 * Models the root FileList element of an SDK extension manifest for XmlSerializer. Root attributes
 * such as platform settings, minimum versions and framework identities map to string properties.
 * Child File elements become AppXSdkFileEntry objects. Dependencies are not read as elements: they
 * are parsed on demand from the DependsOn attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.Utility.AppX
{
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "FileList")]
    [DebuggerDisplay("{DisplayName}, path:{Path}")]
    public class AppXSdkManifest
    {
        /// <summary>
        /// Every attribute is kept as the raw string from the XML, with no parsing or validation.
        /// An absent attribute leaves its property null.
        /// </summary>
        [XmlAttribute("AppliesTo")]
        public string AppliesTo { get; set; }
        [XmlAttribute("AppX")]
        public string AppX { get; set; }
        [XmlAttribute("AppX-Debug")]
        public string AppXDebug { get; set; }
        [XmlAttribute("AppX-Debug-x86")]
        public string AppXDebugx86 { get; set; }
        [XmlAttribute("AppX-Debug-x64")]
        public string AppXDebugx64 { get; set; }
        [XmlAttribute("AppX-Debug-ARM")]
        public string AppXDebugARM { get; set; }
        [XmlAttribute("AppX-Release")]
        public string AppXRelease { get; set; }
        [XmlAttribute("AppX-Release-x86")]
        public string AppXReleasex86 { get; set; }
        [XmlAttribute("AppX-Release-x64")]
        public string AppXReleasex64 { get; set; }
        [XmlAttribute("AppX-Release-ARM")]
        public string AppXReleaseARM { get; set; }
        [XmlAttribute("CopyPayloadToSubDirectory")]
        public string CopyPayloadToSubDirectory { get; set; }
        [XmlAttribute("CopyRedistToSubDirectory")]
        public string CopyRedistToSubDirectory { get; set; }
        [XmlAttribute("DependsOn")]
        public string DependsOn { get; set; }
        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
        [XmlAttribute("FrameworkIdentity")]
        public string FrameworkIdentity { get; set; }
        [XmlAttribute("FrameworkIdentity-Retail")]
        public string FrameworkIdentityRetail { get; set; }
        [XmlAttribute("FrameworkIdentity-Debug")]
        public string FrameworkIdentityDebug { get; set; }
        [XmlAttribute("MinVSVersion")]
        public string MinVSVersion { get; set; }
        [XmlAttribute("MinToolsVersion")]
        public string MinToolsVersion { get; set; }
        [XmlAttribute("MinOSVersion")]
        public string MinOSVersion { get; set; }
        [XmlAttribute("ProductFamilyName")]
        public string ProductFamilyName { get; set; }
        [XmlAttribute("TargetFramework")]
        public string TargetFramework { get; set; }
        [XmlAttribute("UseProcessorArchitecture")]
        public string UseProcessorArchitecture { get; set; }

        /// <summary>
        /// Each File child of the root FileList element becomes one entry. Nil items are not
        /// expected here, since IsNullable is false.
        /// </summary>
        [XmlElement("File", typeof(AppXSdkFileEntry), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public List<AppXSdkFileEntry> FileEntries { get; set; }

        /// <summary>
        /// The value is rebuilt from DependsOn on each read and projected lazily, so every
        /// enumeration creates new entry objects. For example, "A; B" yields "A" and "B". "A;;B"
        /// also yields an entry with an empty Identity, because empty segments are kept.
        /// </summary>
        public IEnumerable<AppXSdkDependencyEntry> DependencyEntries
        {
            get
            {
                // A null or empty DependsOn gives an empty sequence instead of a single
                // empty-identity entry.
                if (!String.IsNullOrEmpty(DependsOn))
                    return DependsOn.Split(';').Select(d => new AppXSdkDependencyEntry { Identity = d.Trim() });
                return Enumerable.Empty<AppXSdkDependencyEntry>();
            }
        }

        /// <summary>
        /// Starts FileEntries empty, so a manifest without File children still has a usable list.
        /// </summary>
        public AppXSdkManifest()
        {
            FileEntries = new List<AppXSdkFileEntry>();
        }

        /// <summary>
        /// This property has no XmlAttribute mapping, so XmlSerializer's default rules treat it as
        /// a child element named Path.
        /// </summary>
        public string Path { get; set; }
    }
}
