/*
 * Relays an editor buffer's changes to a remote side and applies the remote side's changes to it.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface ITextBufferWrapper : IDisposable
    {
        event EventHandler<RemoteTextContentChangedEventArgs> Changed;

        bool ApplyChanges(RemotableDesignerTextContentChange change);

        RemotableBufferSync BulkSync();

        int CurrentSnapshotVersion { get; }

        object VSTextBufferTag { get; }

        bool IsReadOnly { get; }

        bool IsDirty { get; }
    }
}
