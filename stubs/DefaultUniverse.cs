/*
 * Stand-in for the metadata reader library's DefaultUniverse, which can't be had here. It hands
 * the reading on to System.Reflection.MetadataLoadContext. Its assemblies and types, and the types
 * reached from those (base, element and generic types), are marked IMetadataOnly and belong to the
 * wrapper of their own assembly. Its assemblies carry the IDisposed marker that the reflection
 * extensions read, so they report themselves disposed once the universe is. References are found
 * among the loaded assemblies, then through the Resolve event, then in the running runtime's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.DesignTools.Utility.Extensions
{
    public interface IDisposed
    {
        bool IsDisposed { get; }
    }
}

namespace Microsoft.MetadataReader
{
    using Microsoft.VisualStudio.DesignTools.Utility.Extensions;

    public interface IMetadataOnly
    {
    }

    public sealed class ResolveAssemblyNameEventArgs : EventArgs
    {
        public ResolveAssemblyNameEventArgs(AssemblyName name)
        {
            this.Name = name;
        }

        public AssemblyName Name { get; }

        public Assembly Target { get; set; }
    }

    public sealed class DefaultUniverse : IDisposable
    {
        private readonly MetadataLoadContext context;
        private readonly List<MetadataOnlyAssembly> assemblies = new List<MetadataOnlyAssembly>();

        public DefaultUniverse()
        {
            this.context = new MetadataLoadContext(new UniverseResolver(this));
        }

        public event EventHandler<ResolveAssemblyNameEventArgs> Resolve;

        public bool IsDisposed { get; private set; }

        public Assembly LoadAssemblyFromFile(string path)
        {
            return this.Wrap(this.context.LoadFromAssemblyPath(path));
        }

        public void AddAssembly(Assembly assembly)
        {
            this.Wrap(assembly is MetadataOnlyAssembly metadataOnly ? metadataOnly.Inner : assembly);
        }

        public void Dispose()
        {
            this.IsDisposed = true;
            this.context.Dispose();
        }

        private MetadataOnlyAssembly Wrap(Assembly assembly)
        {
            lock (this.assemblies)
            {
                MetadataOnlyAssembly wrapper = this.assemblies.FirstOrDefault(a => a.Inner == assembly);
                if (wrapper == null)
                {
                    wrapper = new MetadataOnlyAssembly(this, assembly);
                    this.assemblies.Add(wrapper);
                }
                return wrapper;
            }
        }

        private sealed class UniverseResolver : MetadataAssemblyResolver
        {
            private readonly DefaultUniverse universe;

            public UniverseResolver(DefaultUniverse universe)
            {
                this.universe = universe;
            }

            public override Assembly Resolve(MetadataLoadContext context, AssemblyName assemblyName)
            {
                Assembly loaded = context.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName.Name, StringComparison.OrdinalIgnoreCase));
                if (loaded != null)
                {
                    return loaded;
                }

                var e = new ResolveAssemblyNameEventArgs(assemblyName);
                this.universe.Resolve?.Invoke(this.universe, e);
                if (e.Target != null)
                {
                    return e.Target is MetadataOnlyAssembly metadataOnly ? metadataOnly.Inner : e.Target;
                }

                string runtimePath = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), assemblyName.Name + ".dll");
                return File.Exists(runtimePath) ? context.LoadFromAssemblyPath(runtimePath) : null;
            }
        }

        private sealed class MetadataOnlyAssembly : Assembly, IMetadataOnly, IDisposed
        {
            private readonly DefaultUniverse universe;

            public MetadataOnlyAssembly(DefaultUniverse universe, Assembly inner)
            {
                this.universe = universe;
                this.Inner = inner;
            }

            public Assembly Inner { get; }

            public bool IsDisposed => this.universe.IsDisposed;

            public override string FullName => this.Inner.FullName;

            public override string Location => this.Inner.Location;

            public override bool GlobalAssemblyCache => this.Inner.GlobalAssemblyCache;

            public override AssemblyName GetName(bool copiedName) => this.Inner.GetName(copiedName);

            public override AssemblyName[] GetReferencedAssemblies() => this.Inner.GetReferencedAssemblies();

            public override Type[] GetTypes() => this.Inner.GetTypes().Select(t => (Type)new MetadataOnlyType(this, t)).ToArray();

            public Type WrapType(Type type) => type == null ? null : new MetadataOnlyType(this.universe.Wrap(type.Assembly), type);
        }

        private sealed class MetadataOnlyType : TypeDelegator, IMetadataOnly
        {
            private readonly MetadataOnlyAssembly assembly;

            public MetadataOnlyType(MetadataOnlyAssembly assembly, Type type)
                : base(type)
            {
                this.assembly = assembly;
            }

            public override Assembly Assembly => this.assembly;

            public override Type BaseType => this.assembly.WrapType(this.typeImpl.BaseType);

            public override bool IsGenericType => this.typeImpl.IsGenericType;

            public override bool IsGenericTypeDefinition => this.typeImpl.IsGenericTypeDefinition;

            public override bool IsGenericParameter => this.typeImpl.IsGenericParameter;

            public override Type GetElementType() => this.assembly.WrapType(this.typeImpl.GetElementType());

            public override Type GetGenericTypeDefinition() => this.assembly.WrapType(this.typeImpl.GetGenericTypeDefinition());

            public override Type[] GetGenericArguments() => this.typeImpl.GetGenericArguments().Select(this.assembly.WrapType).ToArray();
        }
    }
}
