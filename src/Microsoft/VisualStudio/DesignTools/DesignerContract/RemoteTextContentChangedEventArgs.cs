/*
 * Carries a change set to the remote side.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    [Serializable]
    public class RemoteTextContentChangedEventArgs : EventArgs
    {
        public RemoteTextContentChangedEventArgs(RemotableDesignerTextContentChange change)
        {
            Change = change;
        }

        public RemotableDesignerTextContentChange Change { get; }
    }
}
