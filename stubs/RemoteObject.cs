/*
 * Stand-in for a remote object that the isolation host hands in across an isolation boundary,
 * which can't be had here: its lifetime token lives until End is called. It implements the
 * library's IRemoteObject, so it is compiled into the example and the tests, not into Stubs.csproj.
 */
using System.Threading;
using Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation.Remoting;

namespace Microsoft.VisualStudio.DesignTools.Stubs
{
    public sealed class RemoteObject : IRemoteObject
    {
        private readonly LifetimeToken token = new LifetimeToken();

        public ILifetimeToken CreateLifetimeToken() => this.token;

        /// <summary>Ends the object's life, as when its isolation domain goes away.</summary>
        public void End() => this.token.EndOfLifeEvent.Set();

        private sealed class LifetimeToken : ILifetimeToken
        {
            internal readonly ManualResetEvent EndOfLifeEvent = new ManualResetEvent(false);

            public bool IsAlive => !EndOfLifeEvent.WaitOne(0);

            public WaitHandle EndOfLife => EndOfLifeEvent;

            public int STAIdentity => 1;

            public int ApartmentIdentity => 1;

            public void Dispose()
            {
            }
        }
    }
}
