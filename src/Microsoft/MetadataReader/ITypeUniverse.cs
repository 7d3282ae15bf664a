/*
 * Resolves types, assemblies and modules within one universe: built-in types by CorElementType,
 * types by full name, and the system assembly. ResolveAssembly takes either an AssemblyName or a
 * scope module plus AssemblyRef token.
 */
using System;
using System.Reflection;

namespace Microsoft.MetadataReader
{
    /// <summary>
    /// Defines an interface for working with the set of types, i.e. type universe, which
    /// is derived from the set of assemblies and modules in an assembly load context.
    /// </summary>
    internal interface ITypeUniverse
    {
        Type GetBuiltInType(CorElementType elementType);

        Type GetTypeXFromName(string fullName);

        Assembly GetSystemAssembly();

        Assembly ResolveAssembly(AssemblyName name);

        Assembly ResolveAssembly(Module scope, Token tokenAssemblyRef);

        /// <summary>
        /// Answers with a bool whether a name would bind to the given assembly, without returning
        /// an Assembly.
        /// </summary>
        bool WouldResolveToAssembly(AssemblyName name, Assembly assembly);

        Module ResolveModule(Assembly containingAssembly, string moduleName);
    }
}
