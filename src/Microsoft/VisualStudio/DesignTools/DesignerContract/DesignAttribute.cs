/*
 * Serializable value type for one attribute instance, holding its full name and a dictionary of
 * its property values keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
	/// <summary>
	/// Represents an attribute used during design-time.
	/// </summary>
	[Serializable]
	[DebuggerDisplay ("{FullName,nq}")]
	public struct DesignAttribute
	{
		/// <summary>
		/// The dictionary is kept by reference, so the struct can only be serialized if the
		/// dictionary's concrete type and its values are serializable.
		/// </summary>
		public DesignAttribute (string fullName, IDictionary<string, object> data)
		{
			this.FullName = fullName;
			this.Data = data;
		}

		/// <summary>
		/// Gets the full name (namespace-qualified name) of the attribute.
		/// </summary>
		public string FullName { get; }

		/// <summary>
		/// Gets the collection of property values of the attribute instance.
		/// </summary>
		public System.Collections.Generic.IDictionary<string, object> Data { get; }
	}
}
