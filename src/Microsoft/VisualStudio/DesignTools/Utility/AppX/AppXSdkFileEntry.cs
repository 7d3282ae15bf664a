/*
 * Describes one File element of the SDK manifest for XmlSerializer. Its attributes map to plain
 * string properties, and its nested toolbox-item and registration elements fill two typed lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.Utility.AppX
{
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "File")]
    [DebuggerDisplay("{Reference}; Content: {Content}")]
    public class AppXSdkFileEntry
    {
        [XmlAttribute("Content")]
        public string Content { get; set; }
        [XmlAttribute("Implementation")]
        public string Implementation { get; set; }
        [XmlAttribute("Reference")]
        public string Reference { get; set; }
        [XmlAttribute("DesignTime")]
        public string DesignTime { get; set; }
        [XmlAttribute("Redist")]
        public string Redist { get; set; }

        /// <summary>
        /// Each ToolboxItems child of the File element becomes one entry. IsNullable lets a nil
        /// item come through as a null list element.
        /// </summary>
        [XmlElement("ToolboxItems", typeof(AppXSdkToolboxItemsEntry), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public List<AppXSdkToolboxItemsEntry> ToolboxItemsEntries { get; set; }

        [XmlElement("Registration", typeof(AppXSdkRegistrationEntry), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public List<AppXSdkRegistrationEntry> RegistrationEntries { get; set; }

        /// <summary>
        /// Both lists start empty, so a File element with no nested entries leaves empty lists
        /// rather than null.
        /// </summary>
        public AppXSdkFileEntry()
        {
            ToolboxItemsEntries = new List<AppXSdkToolboxItemsEntry>();
            RegistrationEntries = new List<AppXSdkRegistrationEntry>();
        }
    }
}
