/*
 * Serializable value type that describes one type by its full name, attributes, members and
 * converter. It nests DesignAttribute and DesignMember values and refers to a DesignTypeConverter
 * object. Its get-only properties are set once in the constructor, and a default instance leaves
 * all of them null.
 */
using System;
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
	/// <summary>
	/// Represents a type used during design-time.
	/// </summary>
	[Serializable]
	[DebuggerDisplay ("{FullName,nq}")]
	public struct DesignType
	{
		/// <summary>
		/// Stores the arguments by reference without copying or null checks, so anyone who shares
		/// an array sees later changes to it, and a null converter is accepted.
		/// </summary>
		public DesignType (string fullName, DesignAttribute[] attributes, DesignMember[] members, DesignTypeConverter typeConverter)
		{
			this.FullName = fullName;
			this.Attributes = attributes;
			this.Members = members;
			this.TypeConverter = typeConverter;
		}

		/// <summary>
		/// Gets the full name (namespace-qualified name) of the type.
		/// </summary>
		/// <value>The full name of the type.</value>
		public string FullName { get; }

		/// <summary>
		/// Gets the collection of custom attributes declared on the type.
		/// </summary>
		/// <value>The collection of custom attributes declared on the type.</value>
		public DesignAttribute[] Attributes { get; }

		/// <summary>
		/// Gets the design-time members of the type.
		/// </summary>
		/// <value>The design-time members of the type.</value>
		public DesignMember[] Members { get; }

		/// <summary>
		/// Gets the type converter associated with the type.
		/// </summary>
		/// <value>The type converter associated with the type.</value>
		public DesignTypeConverter TypeConverter { get; }
	}
}
