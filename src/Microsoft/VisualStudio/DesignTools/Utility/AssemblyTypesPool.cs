/*
 * Keeps the types of each assembly once they are read, for as long as the assembly lives.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Microsoft.VisualStudio.DesignTools.Utility
{
    internal static class AssemblyTypesPool
    {
        private static readonly ConditionalWeakTable<Assembly, Type[]> typesByAssembly = new ConditionalWeakTable<Assembly, Type[]>();

        /// <summary>
        /// The assembly's types, read through GetTypesNotCached the first time; onError hears of
        /// failures of that read only.
        /// </summary>
        public static Type[] GetTypes(Assembly assembly, Action<Exception> onError)
        {
            return typesByAssembly.GetValue(assembly, a => AssemblyHelper.GetTypesNotCached(a, onError));
        }
    }
}
