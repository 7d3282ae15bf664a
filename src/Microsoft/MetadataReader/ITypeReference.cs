/*
 * A TypeRef row: its token, raw and full names, resolution scope token and declaring Module.
 */
using System.Reflection;

namespace Microsoft.MetadataReader
{
    internal interface ITypeReference : ITypeProxy
    {
        Token TypeRefToken { get; }

        string RawName { get; }

        Token ResolutionScope { get; }

        string FullName { get; }

        Module DeclaringScope { get; }
    }
}
