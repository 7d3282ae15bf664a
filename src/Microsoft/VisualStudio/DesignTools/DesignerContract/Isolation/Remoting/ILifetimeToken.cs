/*
 * The lifetime of a remote object: whether it is alive, a handle signalled at its end, and the identities of its thread and apartment. Disposing the token gives it up.
 */
using System;
using System.Threading;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation.Remoting
{
    public interface ILifetimeToken : IDisposable
    {
        bool IsAlive { get; }

        WaitHandle EndOfLife { get; }

        int STAIdentity { get; }

        int ApartmentIdentity { get; }
    }
}
