/*
 * A type given as raw signature bytes, read within its declaring Module.
 */
using System.Reflection;

namespace Microsoft.MetadataReader
{
    internal interface ITypeSignatureBlob : ITypeProxy
    {
        byte[] Blob { get; }

        Module DeclaringScope { get; }
    }
}
