/*
 * Describes a type converter by its name, whether it converts from strings, and its standard
 * values. Unlike the struct descriptors beside it, this is a class, so a converter can be null and
 * one instance can be shared by a type and its members. All properties are set once in the
 * constructor.
 */
using System;
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
	/// <summary>
	/// Represents a type converter used during design-time.
	/// </summary>
	[Serializable]
	[DebuggerDisplay ("{Name,nq}")]
	public class DesignTypeConverter
	{
		/// <summary>
		/// Stores every argument as given. An empty array stays distinct from null, and the
		/// exclusive flag is kept independently, so nothing ties it to whether standard values
		/// exist.
		/// </summary>
		public DesignTypeConverter (string name, bool canConvertFromString, bool isStandardValuesExclusive, string[] standardValues)
		{
			this.Name = name;
			this.CanConvertFromString = canConvertFromString;
			this.IsStandardValuesExclusive = isStandardValuesExclusive;
			this.StandardValues = standardValues;
		}

		/// <summary>
		/// Gets the name of the TypeConverter.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets a value indicating whether this converter supports the one argument constructor that takes a string.
		/// </summary>
		public bool CanConvertFromString { get; }

		/// <summary>
		/// Gets a value indicating whether GetStandardValues() returns an exclusive list of possible values.
		/// </summary>
		public bool IsStandardValuesExclusive { get; }

		/// <summary>
		/// Gets the collection of possible values for this object when it's used in the design-time interface, or null, if those values are not known.
		/// </summary>
		public string[] StandardValues { get; }
	}
}
