/*
 * A buffer change: the changed ranges, and DeferChange, which keeps the pre-change text as the buffer's view until the returned token is disposed.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostTextChangedEventArgs : EventArgs
    {
        private readonly Func<HostTextChangedEventArgs, IDisposable> deferChange;

        public HostTextChangedEventArgs(IEnumerable<IHostTextRange> changedRanges, Func<HostTextChangedEventArgs, IDisposable> deferChange)
        {
            ChangedRanges = changedRanges;
            this.deferChange = deferChange;
        }

        public IEnumerable<IHostTextRange> ChangedRanges { get; }

        public IDisposable DeferChange()
        {
            return this.deferChange(this);
        }
    }
}
