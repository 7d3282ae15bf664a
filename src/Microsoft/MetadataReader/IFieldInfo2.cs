namespace Microsoft.MetadataReader {
	/// <summary>
	/// Describes a field prior to use in a TypeUniverse.
	/// </summary>
    internal interface IFieldInfo2 {
		/// <summary>
		/// Gets the static fixed raw field data.
		/// </summary>
		byte[] GetRvaField();
	}
}
