/*
 * A disposable domain that loads a type by assembly name, code base and type name and returns it
 * as an IRemoteObject; DomainTerminated reports its end.
 */
using Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation.Remoting;
using Microsoft.VisualStudio.DesignTools.Utility;

using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation
{
    public interface IIsolationDomain : IDisposable
    {
        PlatformIdentifier PlatformIdentifier { get; }

        string Identifier { get; }

        bool CanReload { get; }

        event EventHandler DomainTerminated;

        IRemoteObject CreateInstance(string assemblyName, string assemblyCodeBase, string typeName);
    }
}
