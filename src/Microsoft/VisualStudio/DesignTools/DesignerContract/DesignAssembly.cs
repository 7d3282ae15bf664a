/*
 * Serializable value type that pairs an assembly's attributes with its types, keeping both arrays
 * as the constructor receives them. A default instance holds null for both arrays.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
	/// <summary>
	/// Represents an assembly used during design-time.
	/// </summary>
	[Serializable]
	public struct DesignAssembly
	{
		public DesignAssembly (DesignAttribute[] attributes, DesignType[] types)
		{
			this.Attributes = attributes;
			this.Types = types;
		}

		/// <summary>
		/// Gets the collection of custom attributes declared on the assembly.
		/// </summary>
		public DesignAttribute[] Attributes { get; }

		/// <summary>
		/// Gets the collection of all the types within the assembly.
		/// </summary>
		public DesignType[] Types { get; }
	}
}
