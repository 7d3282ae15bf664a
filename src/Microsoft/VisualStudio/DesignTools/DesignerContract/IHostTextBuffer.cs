/*
 * The designer's editable text buffer: edits, change and dirty-state notifications, change tracking and suspension, undo, read-only and dirty state, and the editor options.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostTextBuffer : IHostReadOnlyTextBuffer
    {
        IHostTextSnapshot CurrentSnapshot { get; }

        IXamlEditorOptions EditorOptions { get; }

        event EventHandler<HostDirtyStateChangedEventArgs> DirtyStateChanged;

        event EventHandler<HostTextChangedEventArgs> TextChanged;

        void SetText(int offset, int length, string text);

        void SetBatchText(HostSetTextInfo[] textInfos, bool isNormalized);

        IHostTextChangesTracker RecordChanges(HostShouldTrackChange shouldTrackChange);

        IDisposable SuspendChanges(bool useInitialSnapshot);

        IHostUndoManager UndoManager { get; }

        bool IsReadOnly { get; }

        bool IsDirty { get; }

        void MarkDirty();
    }
}
