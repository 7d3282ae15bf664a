/*
 * Relays an editor buffer's content and content-type changes to listeners as remotable records
 * carrying version numbers and the old-span/new-text changes. It also applies incoming change
 * lists to the buffer, tagging those edits with itself so they are not echoed back. Handlers are
 * attached in the constructor and detached in Dispose. BulkSync supplies the full text with its
 * version for a complete resync.
 */
using Microsoft.VisualStudio.DesignTools.DesignerContract;
using Microsoft.VisualStudio.DesignTools.Utility;
using Microsoft.VisualStudio.Text;
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices
{
    /// <summary>
    /// Wrapper over an ITextBuffer to facilitate communication between client and host
    /// </summary>
    internal class TextBufferWrapper : ITextBufferWrapper
    {
        private readonly ITextBuffer genuineBuffer;
        private readonly ISharedBuffer sharedBuffer;

        /// <summary>
        /// Shared result for notifications that carry no text edits, such as content-type changes.
        /// </summary>
        private static readonly RemotableTextChange[] EmptyTextChanges = new RemotableTextChange[0];

        public TextBufferWrapper(ITextBuffer genuineBuffer, ISharedBuffer sharedBuffer)
        {
            this.sharedBuffer = sharedBuffer;
            this.genuineBuffer = genuineBuffer;
            // The high-priority event reports edits before the buffer's normal Changed subscribers
            // run.
            this.genuineBuffer.ChangedHighPriority += OnBufferChanged;
            this.genuineBuffer.ContentTypeChanged += OnContentTypeChanged;
        }

        #region ITextBufferWrapper interface

        public event EventHandler<RemoteTextContentChangedEventArgs> Changed;

        public void Dispose()
        {
            this.genuineBuffer.ContentTypeChanged -= OnContentTypeChanged;
            this.genuineBuffer.ChangedHighPriority -= OnBufferChanged;
        }

        #endregion ITextBufferWrapper interface

        #region local methods - change notifications

        private void OnBufferChanged(object sender, TextContentChangedEventArgs e)
        {
            NotifyChangedHandlers(e, e.Changes);
        }

        private void OnContentTypeChanged(object sender, ContentTypeChangedEventArgs e)
        {
            NotifyChangedHandlers(e);
        }

        /// <summary>
        /// Edits this wrapper applied itself are skipped by comparing the edit tag. When there are
        /// no listeners, nothing is built. Content-type changes pass no changes, so they send an
        /// empty change array with the new version numbers.
        /// </summary>
        private void NotifyChangedHandlers(TextSnapshotChangedEventArgs e, INormalizedTextChangeCollection normalizedChanges = null)
        {
            if (e.EditTag == this)
            {
                // skipping my own change
                return;
            }

            var handler = this.Changed;
            if (handler == null)
            {
                // no one listening
                return;
            }

            var hostTextContentChange = new RemotableDesignerTextContentChange(
                e.After.Version.VersionNumber,
                e.After.Version.ReiteratedVersionNumber,
                GetTextChanges(normalizedChanges));

            handler(this, new RemoteTextContentChangedEventArgs(hostTextContentChange));
        }

        /// <summary>
        /// Prepare the array of TextChanges used by workspace to switch to perf based approach 
        /// </summary>
        private RemotableTextChange[] GetTextChanges(INormalizedTextChangeCollection normalizedChanges)
        {
            if (normalizedChanges == null)
            {
                return EmptyTextChanges;
            }

            var normalizedChangeCount = normalizedChanges.Count;
            var remotableChanges = new RemotableTextChange[normalizedChangeCount];

            for (var index = 0; index < normalizedChangeCount; index++)
            {
                var normalizedChange = normalizedChanges[index];
                remotableChanges[index] = new RemotableTextChange(
                    normalizedChange.OldPosition, normalizedChange.OldLength, normalizedChange.NewText);
            }
            return remotableChanges;
        }

        #endregion local methods

        #region ITextBufferWrapper interface impl

        /// <summary>
        /// In a unit test environment this reports a change without editing the buffer. Otherwise
        /// every replacement is applied in one edit tagged with this wrapper, and all positions
        /// refer to the snapshot the edit started from. The result is true only when Apply produced
        /// a new snapshot.
        /// </summary>
        public bool ApplyChanges(RemotableDesignerTextContentChange change)
        {
            sharedBuffer.PrepareBufferForEdit();

            if (UnitTestHelper.IsUnitTestEnvironment)
            {
                return true; // full reload
            }

            using (var edit = this.genuineBuffer.CreateEdit(
                EditOptions.None,
                reiteratedVersionNumber: null,
                editTag: this))
            {
                foreach (var item in change.Changes)
                {
                    edit.Replace(item.OldPosition, item.OldLength, item.NewText);
                }

                return !ReferenceEquals(edit.Apply(), edit.Snapshot);
                    // returns true if there are changes
            }
        }

        public RemotableBufferSync BulkSync()
        {
            // Text and both version numbers are read from one snapshot, so they stay consistent
            // with each other.
            var snapshot = this.genuineBuffer.CurrentSnapshot;
            return new RemotableBufferSync(snapshot.GetText(), snapshot.Version.VersionNumber, snapshot.Version.ReiteratedVersionNumber);
        }

        public int CurrentSnapshotVersion
        {
            get { return this.genuineBuffer.CurrentSnapshot.Version.VersionNumber; }
        }

        public object VSTextBufferTag
        {
            get { return genuineBuffer; }
        }

        public bool IsReadOnly
        {
            // Only position 0 of the buffer is checked.
            get { return genuineBuffer.IsReadOnly(0); }
        }

        public bool IsDirty
        {
            // Dirty state is not available through this wrapper, and reading it throws.
            get { throw new NotSupportedException(); }
        }

        #endregion ITextBufferWrapper interface impl
    }
}
