/*
 * Gives callers an assembly's type universe through a single property.
 */
namespace Microsoft.MetadataReader {
    internal interface IAssembly2 {
		/// <summary>
		/// Gets the universe of types referenced by the assembly.
		/// </summary>
		ITypeUniverse TypeUniverse { get; }
	}
}
