/*
 * Serializable value type for one member, holding its name, attributes and converter, and the
 * debugger shows only the member name.
 */
using System;
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
	/// <summary>
	/// Represents a member (property or event) used during design-time.
	/// </summary>
	[Serializable]
	[DebuggerDisplay ("{MemberName,nq}")]
	public struct DesignMember
	{
		/// <summary>
		/// Stores arguments by reference without validation, so a null attributes array or a null
		/// converter passes through unchanged.
		/// </summary>
		public DesignMember (string memberName, DesignAttribute[] attributes, DesignTypeConverter typeConverter)
		{
			this.MemberName = memberName;
			this.Attributes = attributes;
			this.TypeConverter = typeConverter;
		}

		/// <summary>
		/// Gets the name of the member.
		/// </summary>
		public string MemberName { get; }

		/// <summary>
		/// Gets the collection of custom attributes declared on the member.
		/// </summary>
		public DesignAttribute[] Attributes { get; }

		/// <summary>
		/// Gets the type converter associated with the member.
		/// </summary>
		public DesignTypeConverter TypeConverter { get; }
	}
}
