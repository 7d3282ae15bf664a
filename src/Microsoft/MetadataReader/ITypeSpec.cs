/*
 * A signature blob that also carries its TypeSpec table token.
 */
namespace Microsoft.MetadataReader
{
    internal interface ITypeSpec : ITypeSignatureBlob, ITypeProxy
    {
        Token TypeSpecToken { get; }
    }
}
