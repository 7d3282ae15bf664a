/*
 * Common base for type references and signatures: each names its ITypeUniverse and yields a Type
 * through GetResolvedType.
 */
using System;

namespace Microsoft.MetadataReader
{
    /// <summary>
    /// Defines an interface for querying a type proxy object for information about
    /// the type it can resolve to at a "build/compile" stage.
    /// </summary>
    internal interface ITypeProxy
    {
        ITypeUniverse TypeUniverse { get; }

        Type GetResolvedType();
    }
}
