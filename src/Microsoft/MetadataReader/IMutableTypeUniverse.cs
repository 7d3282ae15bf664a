/*
 * A type universe that accepts further assemblies through AddAssembly.
 */
using System.Reflection;

namespace Microsoft.MetadataReader
{
    internal interface IMutableTypeUniverse : ITypeUniverse
    {
        void AddAssembly(Assembly assembly);
    }
}
