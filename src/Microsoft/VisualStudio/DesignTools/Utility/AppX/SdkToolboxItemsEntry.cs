/*
 * Maps toolbox XML for XmlSerializer: a ToolboxItems root with VSCategory and BlendCategory
 * attributes holds Item elements, each with a Type attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Microsoft.VisualStudio.DesignTools.Utility.AppX
{
	[Serializable]
	[XmlType(AnonymousType = true)]
	[XmlRoot("Item")]
	public class AppXSdkToolboxItem
	{
		[XmlAttribute("Type")]
		public string Type { get; set; }
	}

	// This represents the ToolboxItems element.
	// It mainly references the actual item, but also defines 
	// which category the item is in.
	[Serializable]
	[XmlType(AnonymousType = true)]
	[XmlRoot("ToolboxItems")]
	public class AppXSdkToolboxItemsEntry
	{
		public AppXSdkToolboxItemsEntry() {
			// The list exists before deserialization, so an entry with no nested item list still
			// has a non-null, empty list.
			ItemEntries = new List<AppXSdkToolboxItem>();
		}

		/// <summary>
		/// The Visual Studio Toolbox category name.
		/// </summary>
		[XmlAttribute("VSCategory")]
		public string VSCategory {
			get;
			set;
		}
		/// <summary>
		/// The Blend Toolbox category name.
		/// </summary>
		[XmlAttribute("BlendCategory")]
		public string BlendCategory {
			get;
			set;
		}

		[XmlElement("Item", IsNullable = true, Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Type = typeof(AppXSdkToolboxItem))]
		public List<AppXSdkToolboxItem> ItemEntries {
			get;
			set;
		}
	}
}
