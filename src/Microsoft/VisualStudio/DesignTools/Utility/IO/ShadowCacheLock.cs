/*
 * A lock held on a surface process's shadow cache from its creation; Dispose releases it, once.
 */
using System;
using System.Threading;

namespace Microsoft.VisualStudio.DesignTools.Utility.IO
{
    public sealed class ShadowCacheLock : IDisposable
    {
        private int released;

        public bool IsHeld => this.released == 0;

        public void Dispose()
        {
            Interlocked.Exchange(ref this.released, 1);
        }
    }
}
