/*
 * An editor buffer shared by the designer's wrappers: its locks, edit preparation, undo manager and dirty-state event.
 */
using System;
using Microsoft.VisualStudio.Text;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface ISharedBuffer
    {
        void AddBufferLock();

        void ReleaseBufferLock(bool disposing);

        void PrepareBufferForEdit();

        string ToString();

        ITextBuffer Buffer { get; }

        IHostUndoManager UndoManager { get; }

        event EventHandler<HostDirtyStateChangedEventArgs> DirtyStateChanged;
    }
}
