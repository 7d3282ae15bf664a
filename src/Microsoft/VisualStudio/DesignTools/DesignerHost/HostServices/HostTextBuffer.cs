/*
 * Wraps a shared editor text buffer behind the host text-buffer interfaces. Reads and edit offsets
 * go through a private CurrentSnapshot, which picks, in order: the snapshot captured by a
 * suspension, the After snapshot of the change being delivered, the oldest deferred snapshot, and
 * finally the live buffer. Buffer Changed events pass through OnBufferChanged into the private
 * BufferTextChanged event, and they are queued while a suspension is open. OnBufferTextChanged
 * then merges each change set into one range and raises TextChanged, handing DeferChange to
 * handlers so they can keep the pre-change snapshot as the view. Nested types provide the
 * suspension and deferral tokens, a change tracker, line/column locations, frozen and tracking
 * ranges and tracking points.
 */
using Microsoft.VisualStudio.DesignTools.DesignerContract;
using Microsoft.VisualStudio.DesignTools.Utility;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices
{
    /// <summary>
    /// Remoteable host text buffer.
    /// </summary>
    internal sealed class HostTextBuffer : IHostTextBuffer, IHostReadOnlyTextBuffer, IDisposable, IBufferWrapperProvider, IPropertyOwner
    {
        /// <summary>
        /// Supplies the buffer, its lock, the undo manager and dirty-state events; it is set to
        /// null by Dispose, and CheckDisposed treats null as the disposed flag.
        /// </summary>
        private ISharedBuffer sharedBuffer;
        /// <summary>
        /// Live editor buffer whose edits are made directly; set to null on Dispose.
        /// </summary>
        private ITextBuffer buffer;
        /// <summary>
        /// Handlers of the public TextChanged event; while this is non-null, OnBufferTextChanged
        /// stays subscribed to BufferTextChanged.
        /// </summary>
        private EventHandler<HostTextChangedEventArgs> textChanged;
        /// <summary>
        /// Before snapshots queued by DeferChange in first-in, first-out order; CurrentSnapshot
        /// peeks at the oldest one, and each DeferChangeDisposable dequeues one entry.
        /// </summary>
        private readonly ConcurrentQueue<ITextSnapshot> deferredTextChangeSnapshots = new ConcurrentQueue<ITextSnapshot>();
        /// <summary>
        /// Handlers of the public DirtyStateChanged event; while this is non-null,
        /// DirtyStateChangedPipe is attached to the shared buffer's event.
        /// </summary>
        private EventHandler<HostDirtyStateChangedEventArgs> dirtyStateChangedInternal;

        /// <summary>
        /// Gets the snapshot that existed when this text buffer wrapper was created. This is used
        /// when changes are suspended in order to capture any changes leading up to that point. This
        /// property is required because a text buffer doesn't allow suspending of events; it must
        /// instead have all its changes buffered.
        /// </summary>
        private ITextSnapshot initialSnapshot;

        /// <summary>
        /// Gets a text snapshot that was created when changes were suspended. This is used during changes
        /// so that the outward-facing changes appear to be equal to the initial snapshot.
        /// </summary>
        private ITextSnapshot suspendedSnapshot;

        /// <summary>
        /// Gets the number of suspended disposables that are currently suspending changes to the text
        /// buffer.
        /// </summary>
        private int suspendCount;

        /// <summary>
        /// Gets the text changes that have been suspended. They will be fed back to the wrapper once
        /// all suspended disposables have finished.
        /// </summary>
        private List<TextContentChangedEventArgs> suspendedChanges;

        /// <summary>
        /// Gets the text change that is currently being delivered. It is made available to getters of
        /// the <see cref="CurrentSnapshot"/> property so that they can watch the snapshot as it existed
        /// before the change. This information is required to correctly perform offset translations
        /// that happen as part of the TextChanged event. The call to <see cref="DeferChange"/>
        /// which can happen within the TextChanged event uses this value.
        /// </summary>
        private TextContentChangedEventArgs currentTextChange;

        /// <summary>
        /// Gets the host snapshot cached for the current state of the buffer.
        /// </summary>
        private HostTextSnapshot currentSnapshot;

        /// <summary>
        /// Backing field of BufferTextChanged; whether it is null decides if OnBufferChanged is
        /// attached to buffer.Changed, and OnBufferChanged and Resume invoke it directly.
        /// </summary>
        private event EventHandler<TextContentChangedEventArgs> bufferTextChanged;

        /// <summary>
        /// Takes a buffer lock that only Dispose releases, and records the starting snapshot that
        /// Suspend(true) rolls the view back to. The buffer is also stored in its own property bag
        /// under a string key, so code holding only the property collection exposed through
        /// IPropertyOwner can reach the buffer.
        /// </summary>
        internal HostTextBuffer(ISharedBuffer sharedBuffer)
        {
            this.sharedBuffer = sharedBuffer;
            this.buffer = this.sharedBuffer.Buffer;
            this.sharedBuffer.AddBufferLock();
            this.initialSnapshot = this.buffer.CurrentSnapshot;
            this.buffer.Properties["ITextBufferPropertyKey"] = this.buffer;
        }

        ~HostTextBuffer()
        {
            // Passing false lets ReleaseBufferLock know the call comes from finalization rather
            // than from an explicit Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Unlike the private CurrentSnapshot, this view ignores any change being delivered and the
        /// deferred queue: it reflects only a suspension or the live buffer. The HostTextSnapshot
        /// wrapper is reused while the underlying snapshot is the same instance, and a new one is
        /// built when the snapshot changes.
        /// </summary>
        IHostTextSnapshot IHostTextBuffer.CurrentSnapshot
        {
            get
            {
                var snapshot = this.suspendedSnapshot ?? this.buffer.CurrentSnapshot;
                if (this.currentSnapshot == null || this.currentSnapshot.Snapshot != snapshot)
                {
                    this.currentSnapshot = new HostTextSnapshot(this, snapshot);
                }
                return this.currentSnapshot;
            }
        }

        /// <summary>
        /// Gets IXamlEditorOptions to determine tab and spaces in document.
        /// </summary>
        public IXamlEditorOptions EditorOptions
        {
            get
            {

                // The options come from the buffer's property bag under the IEditorOptions type
                // key; when none are attached, null is returned. A new EditorOptions object is
                // built on each read.
                this.buffer.Properties.TryGetProperty(typeof(IEditorOptions), out IEditorOptions options);
                if (options == null)
                {
                    return null;
                }
                var tabSize = options.GetOptionValue(DefaultOptions.TabSizeOptionId);
                var indentSize = options.GetOptionValue(DefaultOptions.IndentSizeOptionId);
                // The editor stores "convert tabs to spaces", so the value is negated to get
                // useTabs.
                var useTabs = !options.GetOptionValue(DefaultOptions.ConvertTabsToSpacesOptionId);
                return new EditorOptions(insertTabs: useTabs, indentSize: indentSize, tabSize: tabSize);
            }
        }

        PropertyCollection IPropertyOwner.Properties
        {
            get
            {
                // After Dispose this returns null rather than throwing.
                return buffer?.Properties;
            }
        }

        /// <summary>
        /// Event that is raised whenever the underlying buffer text that is wrapped by this object changes.
        /// </summary>
        private event EventHandler<TextContentChangedEventArgs> BufferTextChanged
        {
            // The first internal subscriber attaches OnBufferChanged, so editor change events are
            // only observed while something inside this class listens.
            add
            {
                if (this.bufferTextChanged == null)
                {
                    // This is the first handler, subscribe to the source buffer changed event
                    this.buffer.Changed += OnBufferChanged;
                }
                this.bufferTextChanged += value;
            }
            // When the last internal subscriber leaves, OnBufferChanged is detached from the
            // buffer.
            remove
            {
                this.bufferTextChanged -= value;
                if (this.bufferTextChanged == null)
                {
                    // This is the last handler, unsubscribe from the source buffer event
                    this.buffer.Changed -= OnBufferChanged;
                }
            }
        }

        /// <summary>
        /// This is the text view that all reads and edit offsets use. For example, during
        /// TextChanged delivery with no suspension it returns e.After. Once delivery ends, if a
        /// handler called DeferChange, it returns e.Before until that token is disposed, and only
        /// then the live snapshot.
        /// </summary>
        private ITextSnapshot CurrentSnapshot
        {
            get
            {
                var snapshot = this.suspendedSnapshot;
                var textChange = this.currentTextChange;
                if (snapshot == null && textChange != null)
                {
                    snapshot = textChange.After;
                }
                if (snapshot == null)
                {
                    this.deferredTextChangeSnapshots.TryPeek(out snapshot);
                }
                if (snapshot == null)
                {
                    snapshot = this.buffer.CurrentSnapshot;
                }
                return snapshot;
            }
        }

        /// <summary>
        /// Called when a disposable begins suspending changes. This will capture the current
        /// state of the text buffer and will start accumulating changes that are made to the
        /// buffer so they can be resumed once suspension completes.
        /// </summary>
        private void Suspend(bool useInitialSnapshot)
        {
            // Only the outermost suspension (count going from 0 to 1) captures the snapshot;
            // nested calls just add to the count. With useInitialSnapshot, the view rolls back to
            // the snapshot taken in the constructor instead of the current view.
            if (Interlocked.Increment(ref this.suspendCount) == 1)
            {
                this.suspendedSnapshot = useInitialSnapshot ? this.initialSnapshot : this.CurrentSnapshot;
            }
        }

        /// <summary>
        /// Called when a suspended disposable completes. If all outstanding suspensions are done,
        /// this will resume the notifications of all the accumulated changes.
        /// </summary>
        private void Resume()
        {
            // When the count returns to zero, the suspended state is cleared before replay. As a
            // result, handlers see the live buffer, and any buffer change raised during replay is
            // forwarded at once instead of being queued. Queued changes are replayed in arrival
            // order.
            if (Interlocked.Decrement(ref this.suspendCount) == 0)
            {
                var changes = this.suspendedChanges;
                this.suspendedChanges = null;
                this.suspendedSnapshot = null;

                if (changes != null)
                {
                    foreach (var change in changes)
                    {
                        // This is checked per change, so if every subscriber leaves during replay,
                        // the remaining queued changes are dropped.
                        if (this.bufferTextChanged != null)
                        {
                            this.bufferTextChanged(this.buffer, change);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The sharedBuffer guard makes a second call skip the unsubscribes and the lock release,
        /// while the fields are still set to null. Afterwards, members that call CheckDisposed
        /// throw ObjectDisposedException.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.sharedBuffer != null)
            {
                this.sharedBuffer.DirtyStateChanged -= DirtyStateChangedPipe;
                this.sharedBuffer.ReleaseBufferLock(disposing);
                this.sharedBuffer = null;
                // OnBufferChanged is detached without checking for subscribers; removing a handler
                // that was never added has no effect.
                this.buffer.Changed -= OnBufferChanged;
            }

            this.buffer = null;
            this.suspendedSnapshot = null;
            this.initialSnapshot = null;
        }

        public override string ToString()
        {
            // While alive, the shared buffer's text is used so the wrapper identifies the buffer;
            // after Dispose the default type name is returned.
            if (this.sharedBuffer != null)
            {
                return this.sharedBuffer.ToString();
            }
            return base.ToString();
        }

        private void CheckDisposed()
        {
            if (this.sharedBuffer == null)
            {
                throw new ObjectDisposedException(typeof(HostTextBuffer).Name);
            }
        }

        /// <summary>
        /// Does nothing when there are no internal subscribers or when disposed. While any
        /// suspension is open, the args are added to a list created on first use, and Resume
        /// replays them. Otherwise they are forwarded with the editor buffer as sender.
        /// </summary>
        private void OnBufferChanged(object sender, TextContentChangedEventArgs e)
        {
            if (this.bufferTextChanged != null && this.buffer != null)
            {
                if (this.suspendCount > 0)
                {
                    if (this.suspendedChanges == null)
                    {
                        this.suspendedChanges = new List<TextContentChangedEventArgs>();
                    }

                    this.suspendedChanges.Add(e);
                    return;
                }
                this.bufferTextChanged(this.buffer, e);
            }
        }

        /// <summary>
        /// Event occurs whenever the wrapped buffer raises a text changed event. The logic in
        /// here is only interested in the buffer text changed event to create an aggregate
        /// range of changed text to notify the host.
        /// </summary>
        private void OnBufferTextChanged(object sender, TextContentChangedEventArgs e)
        {
            // Builds one range that covers every change, taking for each change the union of its
            // old and new spans. For example, a change from old (10, len 5) to new (10, len 2)
            // gives offset 10, length 5. A second change with old (30, len 0) and new (27, len 4)
            // widens this to offset 10, length 21.
            if (this.textChanged != null && this.buffer != null)
            {
                IHostTextRange changedRange = null;
                foreach (var change in e.Changes)
                {
                    var unionDeletedRange = new SimpleHostTextRange(change.OldPosition, change.OldLength);
                    var unionNewRange = new SimpleHostTextRange(change.NewPosition, change.NewLength);
                    var unionRange = SimpleHostTextRange.Union(unionDeletedRange, unionNewRange);
                    if (changedRange != null)
                    {
                        changedRange = SimpleHostTextRange.Union(changedRange, unionRange);
                    }
                    else
                    {
                        changedRange = unionRange;
                    }
                }

                // The range stays null only when the event carries no changes, and in that case
                // TextChanged is not raised.
                if (changedRange != null)
                {
                    // The outer value is saved and restored in the finally block, so a nested
                    // delivery, such as one caused by a handler editing the buffer, does not leave
                    // the wrong change in place. Even when a handler throws, the view reverts.
                    var previousTextChange = this.currentTextChange;
                    this.currentTextChange = e;
                    try
                    {
                        // Inform host-based undo manager that a text change has occurred so it can 
                        // properly end the compound undo
                        if (this.sharedBuffer != null)
                        {
                            HostUndoManager hostUndoManager = this.sharedBuffer.UndoManager as HostUndoManager;
                            if (hostUndoManager != null)
                            {
                                // The undo manager is told before the handlers run, so it sees the
                                // change ahead of any edits the handlers make.
                                hostUndoManager.NotifyTextChanged();
                            }
                        }

                        // DeferChange is handed to the handlers so they can call it during this
                        // invocation; outside delivery, currentTextChange is null and the call
                        // does nothing.
                        this.textChanged(this, new HostTextChangedEventArgs(new[] { changedRange }, DeferChange));
                    }
                    finally
                    {
                        this.currentTextChange = previousTextChange;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no change is being delivered. Otherwise it queues the Before snapshot
        /// of that change and returns a token whose disposal dequeues one entry. While entries
        /// remain and nothing is suspended or being delivered, reads and edit offsets use the
        /// oldest queued snapshot.
        /// </summary>
        private IDisposable DeferChange(HostTextChangedEventArgs args)
        {
            if (this.currentTextChange == null)
            {
                // text changes are not deferred if we are not processing a text change
                return null;
            }

            var deferredSnapshot = this.currentTextChange.Before;
            this.deferredTextChangeSnapshots.Enqueue(deferredSnapshot);
            return new DeferChangeDisposable(this);
        }

        private void RemoveDeferredSnapshot()
        {
            // Removes the oldest queued snapshot in first-in, first-out order; nothing happens
            // when the queue is empty.
            this.deferredTextChangeSnapshots.TryDequeue(out _);
        }

        /// <summary>
        /// Uses the same first-and-last subscription pattern as TextChanged, so the shared buffer
        /// is only hooked while this event has handlers; both accessors throw once disposed.
        /// </summary>
        event EventHandler<HostDirtyStateChangedEventArgs> IHostTextBuffer.DirtyStateChanged
        {
            add
            {
                CheckDisposed();
                if (this.dirtyStateChangedInternal == null)
                {
                    this.sharedBuffer.DirtyStateChanged += DirtyStateChangedPipe;
                }
                this.dirtyStateChangedInternal += value;
            }
            remove
            {
                CheckDisposed();
                this.dirtyStateChangedInternal -= value;
                if (this.dirtyStateChangedInternal == null)
                {
                    this.sharedBuffer.DirtyStateChanged -= DirtyStateChangedPipe;
                }
            }
        }

        private void DirtyStateChangedPipe(object sender, HostDirtyStateChangedEventArgs args)
        {
            // Re-raises the shared buffer's event with this wrapper as the sender and the same
            // args.
            if (this.dirtyStateChangedInternal != null)
            {
                this.dirtyStateChangedInternal(this, args);
            }
        }

        /// <summary>
        /// Event raised from a remote thread whenever the wrapped text buffer is changed.
        /// </summary>
        event EventHandler<HostTextChangedEventArgs> IHostTextBuffer.TextChanged
        {
            // A null handler never triggers the subscription chain. The first real handler hooks
            // OnBufferTextChanged into BufferTextChanged, which in turn hooks buffer.Changed.
            add
            {
                CheckDisposed();
                if (this.textChanged == null && value != null)
                {
                    // This is the first handler, subscribe to the source buffer changed event
                    this.BufferTextChanged += OnBufferTextChanged;
                }
                this.textChanged += value;
            }
            // Removing the last handler unwinds the chain, which also detaches buffer.Changed when
            // no tracker is still listening.
            remove
            {
                CheckDisposed();
                this.textChanged -= value;
                if (this.textChanged == null)
                {
                    // This is the last handler, unsubscribe from the source buffer event
                    this.BufferTextChanged -= OnBufferTextChanged;
                }
            }
        }

        /// <summary>
        /// Sets text on the buffer. This is for a single edit.
        /// </summary>
        void IHostTextBuffer.SetText(int offset, int length, string text)
        {
            // Offset and length refer to the view snapshot. They are mapped to the live buffer
            // with EdgeInclusive tracking, so text inserted at either edge is included. For
            // example, if the view is suspended and three characters were since inserted at 0,
            // SetText(5, 2, ...) replaces live span 8 to 10. The replace is skipped when the text
            // is already equal, so no change event is raised.
            CheckDisposed();

            this.sharedBuffer.PrepareBufferForEdit();

            var oldSpan = new SnapshotSpan(this.CurrentSnapshot, offset, length);
            var newSpan = oldSpan.TranslateTo(this.buffer.CurrentSnapshot, SpanTrackingMode.EdgeInclusive);
            if (!text.Equals(this.buffer.CurrentSnapshot.GetText(newSpan), StringComparison.Ordinal))
            {
                buffer.Replace(newSpan, text);
            }
        }

        /// <summary>
        /// All entries go into one ITextEdit and are applied once, which gives a single Changed
        /// event. An edit's positions refer to its starting snapshot, so when isNormalized is true
        /// the accumulated growth is subtracted. For example, entries (Location 0, Length 2,
        /// "abcde") and (Location 13, Length 1) put the second replace at 10.
        /// </summary>
        void IHostTextBuffer.SetBatchText(HostSetTextInfo[] textInfos, bool isNormalized)
        {
            CheckDisposed();
            sharedBuffer.PrepareBufferForEdit();

            // capture this snapshot since we'll modify it as we go
            var wrapperSnapshot = this.CurrentSnapshot;

            // The edit created below starts from this same live snapshot, so spans translated into
            // it match the edit's coordinates.
            var bufferSnapshot = this.buffer.CurrentSnapshot;

            // NOTE: Since the text edits are aggregated in a batch, the locations must be adjusted taking into
            // account the change in text length since the last edit.
            using (var textEdit = this.buffer.CreateEdit())
            {
                int locationDelta = 0;

                for (var i = 0; i < textInfos.Length; i++)
                {
                    var textInfo = textInfos[i];
                    // if the text has been normalized, the location is already adjusted to include the 
                    // accumulated changes to the text size.
                    var editSpan = new Span(textInfo.Location - locationDelta, textInfo.Length);

                    // Translation is needed only when the view differs from the live buffer, as
                    // during a suspension, while a change is delivered, or while deferred
                    // snapshots are queued.
                    if (!ReferenceEquals(wrapperSnapshot, bufferSnapshot))
                    {
                        // Translate the location through the current wrapper snapshot, which may be different 
                        // from the actual buffer because of buffer suspensions
                        var trackingSpan = new SnapshotSpan(wrapperSnapshot, editSpan);
                        trackingSpan = trackingSpan.TranslateTo(bufferSnapshot, SpanTrackingMode.EdgeInclusive);
                        editSpan = trackingSpan.Span;
                    }

                    textEdit.Replace(editSpan, textInfo.Text);

                    if (isNormalized)
                    {
                        // Growth is tracked only for normalized input; otherwise each Location is
                        // taken as already being in pre-edit coordinates.
                        locationDelta += textInfo.Text.Length - textInfo.Length;
                    }
                }

                textEdit.Apply();
            }
        }

        IHostTextChangesTracker IHostTextBuffer.RecordChanges(HostShouldTrackChange shouldTrackChange)
        {
            CheckDisposed();
            // The tracker subscribes to BufferTextChanged at once, and its recorded changes start
            // from the current view; callers dispose it to detach.
            return new HostTextChangesTracker(this, shouldTrackChange);
        }

        /// <summary>
        /// The text buffer backing this instance supports suspending all events while a dialog
        /// is being displayed to the user. The IHostTextBuffer interface, however, does not support
        /// the concept of suspending changes.
        /// </summary>
        IDisposable IHostTextBuffer.SuspendChanges(bool useInitialSnapshot)
        {
            // No disposed check is made. Every call needs its own token disposed before queued
            // notifications are replayed, and disposing a token more than once has no further
            // effect.
            this.Suspend(useInitialSnapshot);
            return new SuspendDisposable(this);
        }

        IHostUndoManager IHostTextBuffer.UndoManager
        {
            get
            {
                CheckDisposed();
                return sharedBuffer.UndoManager;
            }
        }

        bool IHostTextBuffer.IsReadOnly
        {
            get
            {
                // Only position 0 of the live buffer is checked, not the whole text.
                return this.buffer.IsReadOnly(0);
            }
        }

        bool IHostTextBuffer.IsDirty
        {
            get
            {
                // The dirty state comes from an ITextDocument in the buffer's property bag; a
                // buffer without one reports not dirty.
                ITextDocument textDocument;
                if (this.buffer.Properties.TryGetProperty(typeof(ITextDocument), out textDocument))
                {
                    return textDocument.IsDirty;
                }
                return false;
            }
        }

        /// <summary>
        /// Marks the text buffer wrapper dirty, even if the managed git text buffer model doesn't have
        /// changes of its own. Useful when saving a XAML file with encoding changes (file header).
        /// </summary>
        void IHostTextBuffer.MarkDirty()
        {
            if (this.buffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument textDocument))
            {
                // Forces the document dirty with the local current time; without an ITextDocument
                // the call does nothing.
                textDocument.UpdateDirtyState(true, DateTime.Now);
            }
        }

        int IHostReadOnlyTextBuffer.Length
        {
            get
            {
                CheckDisposed();
                // Reports the view snapshot's length, which may differ from the live buffer during
                // suspension or deferral.
                return this.CurrentSnapshot.Length;
            }
        }

        IHostTextLocation IHostReadOnlyTextBuffer.GetLocation(int offset)
        {
            CheckDisposed();
            // The location is computed against the view snapshot: Line is 1-based, Column is
            // 0-based, and offsets past the end are clamped.
            return new HostTextLocation(this.CurrentSnapshot, offset);
        }

        int IHostReadOnlyTextBuffer.GetLineStartFromPosition(int offset)
        {
            CheckDisposed();
            // Returns the start offset of the line that contains the offset, taken from the view
            // snapshot.
            var line = this.CurrentSnapshot.GetLineFromPosition(offset);
            return line.Start.Position;
        }

        int IHostReadOnlyTextBuffer.GetPositionFromLine(int line)
        {
            CheckDisposed();
            // The line number is zero-based here because it is passed straight to the snapshot,
            // unlike the 1-based Line of HostTextLocation.
            var sourceLine = this.CurrentSnapshot.GetLineFromLineNumber(line);
            if (sourceLine == null)
            {
                return -1;
            }
            return sourceLine.Start.Position;
        }

        /// <summary>
        /// Gets the text from the current snapshot.
        /// </summary>
        string IHostReadOnlyTextBuffer.GetText(int offset, int length)
        {
            CheckDisposed();
            // Reads from the view snapshot, so offsets must be in view coordinates.
            return CurrentSnapshot.GetText(offset, length);
        }

        IHostTextRange IHostReadOnlyTextBuffer.CreateRange(int offset, int length)
        {
            CheckDisposed();
            // The range is anchored to the view snapshot and follows later edits when it is read.
            return new TrackingHostTextRange(this, offset, length);
        }

        /// <summary>
        /// A tracking range is pinned to the current view snapshot. Any other range becomes a plain
        /// offset/length copy that can no longer be mapped.
        /// </summary>
        IHostTextRange IHostReadOnlyTextBuffer.FreezeRange(IHostTextRange textRange)
        {
            CheckDisposed();
            var trackingTextRange = textRange as TrackingHostTextRange;
            if (trackingTextRange != null)
            {
                return new FrozenHostTextRange(this.CurrentSnapshot, trackingTextRange.Span);
            }
            return new SimpleHostTextRange(textRange.Offset, textRange.Length);
        }

        IHostReadOnlyTextBuffer IHostReadOnlyTextBuffer.Freeze()
        {
            CheckDisposed();
            // The result holds the current view snapshot, so later edits never change what it
            // reports.
            return new FrozenTextBuffer(this.CurrentSnapshot);
        }

        /// <summary>
        /// Create a tracking point instance to track position in buffer after changes
        /// </summary>
        public IHostTrackingPoint CreateTrackingPoint(int offset)
        {
            // Unlike most members, this uses the live buffer rather than the view snapshot and
            // does not check for disposal.
            return new HostTrackingPoint(this.buffer, offset);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the lock has already been released here.
            GC.SuppressFinalize(this);
        }

        #region IBufferWrapperProvider members

        ITextBufferWrapper IBufferWrapperProvider.GenuineBuffer
        {
            get
            {
                // A new wrapper is built on each read, and it subscribes to buffer events; whoever
                // receives it must dispose it to detach those handlers.
                return new TextBufferWrapper(this.buffer, this.sharedBuffer);
            }
        }

        #endregion

        /// <summary>
        /// Disposable object that accumulates text change events and defers them until the
        /// Dispose method is called.
        /// </summary>
        private sealed class SuspendDisposable : IDisposable
        {
            /// <summary>
            /// Set to null on the first Dispose, so later Dispose calls cannot lower the suspension
            /// count again.
            /// </summary>
            private HostTextBuffer buffer;

            internal SuspendDisposable(HostTextBuffer buffer)
            {
                this.buffer = buffer;
            }

            /// <summary>
            /// When this object is disposed, all pending text change events are fed into the 
            /// wrapper buffer and full text sync can then happen.
            /// </summary>
            void IDisposable.Dispose()
            {
                // The field is read and cleared before Resume so that each token resumes only
                // once.
                var textBuffer = this.buffer;
                this.buffer = null;
                if (textBuffer != null)
                {
                    textBuffer.Resume();
                }
            }
        }

        /// <summary>
        /// Text change tracker implementation that creates a virtual buffer on the host but which
        /// receives actual physical tracking points in the remote buffer that this tracker is recording
        /// changes for. The tracking points are stored in a list. The list is just appended to for
        /// each text change event. In this manner, a complete record of text changes that have happened
        /// since the tracker was initiated is available.
        /// </summary>
        private sealed class HostTextChangesTracker : IHostTextChangesTracker, IDisposable
        {
            /// <summary>
            /// Set to null on Dispose, and read through its private CurrentSnapshot by the range
            /// and offset methods.
            /// </summary>
            private HostTextBuffer textBuffer;

            /// <summary>
            /// Close to the text as it existed when this tracker was created
            /// </summary>
            /// <remarks>
            /// This buffer is captured so that we can calculate the offset mapping between
            /// a position in the original reference text and the post-changes text.
            /// 
            /// Since the original reference will not have had any changes made to it, we can
            /// use this snapshot as the definitive source of position and use the 
            /// ITextVersion.Changes collection for each subsequent version to track the change
            /// in position for the original location
            /// </remarks>
            private ITextSnapshot originalSnapshot;

            /// <summary>
            /// One EdgeExclusive tracking span per recorded single-change event, created on that
            /// event's After snapshot and kept in arrival order.
            /// </summary>
            private List<ITrackingSpan> changes;
            /// <summary>
            /// Once set, the ranges report the whole buffer and no more spans are recorded until
            /// Reset.
            /// </summary>
            private bool changedAll;
            /// <summary>
            /// True once any recorded change made text shorter.
            /// </summary>
            private bool containsRangeDeletions;
            /// <summary>
            /// Stops recording if an event arrives after Dispose has cleared the list.
            /// </summary>
            private bool disposed;
            /// <summary>
            /// Optional filter read on each event; when it is null, every change is recorded.
            /// </summary>
            private HostShouldTrackChange shouldTrackChange;

            /// <summary>
            /// The original snapshot is the wrapper's view at creation, so during a suspension it
            /// is the suspended snapshot rather than the live one.
            /// </summary>
            public HostTextChangesTracker(HostTextBuffer buffer, HostShouldTrackChange shouldTrackChange)
            {
                this.textBuffer = buffer;
                this.textBuffer.BufferTextChanged += OnTextBufferChanged;
                this.originalSnapshot = buffer.CurrentSnapshot;
                this.changes = new List<ITrackingSpan>();
                this.shouldTrackChange = shouldTrackChange;
            }

            /// <summary>
            /// Gets a number that changes whenever text changes happen to the buffer. This can be used
            /// as a simple dirty flag to determine if HasChanged and CreateChangeRange have any values.
            /// </summary>
            /// <remarks>
            /// <para>
            /// This is useful to avoid the need to create change range tracking points in the buffer,
            /// which saves a round trip. The typical use case in the error service is that most of
            /// the time no text changes will have occurred, so doing all the work to examine that
            /// is wasteful.
            /// </para>
            /// </remarks>
            public int ChangeStamp { get; private set; }

            private void OnTextBufferChanged(object sender, TextContentChangedEventArgs e)
            {
                // The stamp is bumped for every delivered event, even ones the filter rejects.
                // Changes made during a suspension only arrive when Resume replays them.
                ChangeStamp++;
                 
                if (this.shouldTrackChange == null || shouldTrackChange())
                {
                    if (!this.disposed)
                    {
                        // An event with several changes cannot be described by one itemized span,
                        // so it switches the tracker to whole-buffer mode.
                        if (e.Changes.Count > 1)
                        {
                            // cannot provide a single range for text that changes in more than 
                            // one spot so there is no need for an itemized list
                            this.changedAll = true;
                        }
                        else if (!this.changedAll)
                        {
                            var currentSnapshot = e.After;
                            foreach (var textChange in e.Changes)
                            {
                                // These are tracking spans and get added in order, which means that
                                // app code can use .Last() to get any of the most recent changes while
                                // keeping track of only the original reference buffer, not all its
                                // versions.

                                // track the new span since that is what application code is interested 
                                // in when recording changes
                                var trackingSpan = currentSnapshot.CreateTrackingSpan(
                                    textChange.NewPosition,
                                    textChange.NewLength,
                                    SpanTrackingMode.EdgeExclusive);

                                this.changes.Add(trackingSpan);

                                // Replacements that shorten text count too; for example, replacing
                                // 5 characters with 2 sets this flag.
                                if (textChange.NewLength < textChange.OldLength)
                                {
                                    // text is being deleted. keep track of this information so that
                                    // app code can know how to proceed when creating change ranges
                                    this.containsRangeDeletions = true;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Gets a value indicating whether any changes have been recorded since the start of
            /// this tracker instance.
            /// </summary>
            bool IHostTextChangesTracker.HasChanged
            {
                get
                {
                    // True in whole-buffer mode or when at least one span was recorded.
                    return this.changedAll || this.changes.Count > 0;
                }
            }

            /// <summary>
            /// Gets a value indicating whether text changes that have been recorded contain any
            /// deletions. This can be used to modify the way a range is looked up after changes
            /// are received to account for cases where the locations are somewhat unpredictable.
            /// </summary>
            bool IHostTextChangesTracker.ContainsRangeDeletions
            {
                get
                {
                    return this.containsRangeDeletions;
                }
            }

            /// <summary>
            /// In whole-buffer mode this returns the full current view. Otherwise it returns the
            /// union of all spans mapped onto the view, or null when nothing was recorded. For
            /// example, spans that map to (4, len 2) and (20, len 1) give offset 4, length 17,
            /// including the gap.
            /// </summary>
            IHostTextRange IHostTextChangesTracker.CreateChangeRange()
            {
                var snapshot = this.textBuffer.CurrentSnapshot;
                if (this.changedAll)
                {
                    return new SimpleHostTextRange(0, snapshot.Length);
                }
                else
                {
                    IHostTextRange changeRange = null;
                    foreach (var change in this.changes)
                    {
                        // The tracking spans were created using the snapshot of the buffer as it was
                        // passed to the change notification by the editor, so translate that span to 
                        // the current buffer state.
                        var changeStart = (int)change.GetStartPoint(snapshot);
                        var changeEnd = (int)change.GetEndPoint(snapshot);

                        var newRange = new SimpleHostTextRange(changeStart, changeEnd - changeStart);
                        changeRange = SimpleHostTextRange.Union(changeRange, newRange);
                    }
                    return changeRange;
                }
            }

            /// <summary>
            /// This is a lazy iterator: the view snapshot is read when enumeration starts, and each
            /// span is yielded separately in recording order without merging.
            /// </summary>
            IEnumerable<IHostTextRange> IHostTextChangesTracker.CreateChangeRanges()
            {
                var snapshot = this.textBuffer.CurrentSnapshot;
                if (this.changedAll)
                {
                    yield return new SimpleHostTextRange(0, snapshot.Length);
                }
                else
                {
                    IHostTextRange changeRange = null;
                    foreach (var change in this.changes)
                    {
                        // The tracking spans were created using the snapshot of the buffer as it was
                        // passed to the change notification by the editor, so translate that span to 
                        // the current buffer state.
                        var changeStart = (int)change.GetStartPoint(snapshot);
                        var changeEnd = (int)change.GetEndPoint(snapshot);

                        changeRange = new SimpleHostTextRange(changeStart, changeEnd - changeStart);
                        yield return changeRange;
                    }
                }
            }

            private int? GetOriginalOffset(int line, int column)
            {
                var lineNumber = line - 1;
                if (lineNumber < 0)
                {
                    // startline+startcharacter should never be negative?
                    return null;
                }

                if (lineNumber >= this.originalSnapshot.LineCount)
                {
                    // startline was too high
                    return null;
                }

                var origLine = this.originalSnapshot.GetLineFromLineNumber(lineNumber);
                var origOffset = origLine.Start.Position + column;
                if (origOffset >= this.originalSnapshot.Length)
                {
                    return null;
                }

                return origOffset;
            }

            int IHostTextChangesTracker.GetOffsetInOriginalReference(int line, int column)
            {
                var origOffset = GetOriginalOffset(line, column);

                if (!origOffset.HasValue)
                {
                    // An invalid position maps to the last offset of the current view, or to 0
                    // when it is empty.
                    return Math.Max(0, this.textBuffer.CurrentSnapshot.Length - 1);
                }

                // Positive tracking moves the point right past text inserted exactly at it when
                // mapping to the current view.
                return this.originalSnapshot.CreateTrackingPoint(origOffset.Value, PointTrackingMode.Positive).GetPosition(this.textBuffer.CurrentSnapshot);
            }

            bool IHostTextChangesTracker.IsChangedFromOriginalReference(int line, int column)
            {
                // An invalid position is treated as changed.
                var origOffset = GetOriginalOffset(line, column);
                if (!origOffset.HasValue)
                {
                    // be conservative and and assume everything has changed
                    return true;
                }

                // Walk through the changes that might affect outcome and see if the offset is affected

                var changeVersion = this.originalSnapshot.Version;
                // Walks each version from the original to the current view through Next links,
                // comparing version numbers.
                while (changeVersion.VersionNumber < this.textBuffer.CurrentSnapshot.Version.VersionNumber)
                {
                    foreach (var change in changeVersion.Changes)
                    {
                        // Each change's old span is in that version's coordinates, so it is mapped
                        // back onto the original snapshot to compare with the original offset.
                        var changeSpan = changeVersion.CreateTrackingSpan(change.OldSpan, SpanTrackingMode.EdgeExclusive);
                        var changeRange = changeSpan.GetSpan(this.originalSnapshot);

                        // Normalized changes are sorted by position, so once a start lies beyond
                        // the offset the rest of this version can be skipped; the outer loop still
                        // goes on to the next version.
                        if (changeRange.Start > origOffset.Value)
                        {
                            // must be later in the file, no need to look further
                            break;
                        }

                        // The end is inclusive. For example, offset 10 with a mapped change (8,
                        // len 2) ends at 10 and counts as changed.
                        if (changeRange.Start + changeRange.Length >= origOffset.Value)
                        {
                            // the change happened at, or overlaps, the queried location    
                            return true;
                        }
                    }

                    changeVersion = changeVersion.Next;
                }

                return false;
            }

            /// <summary>
            /// Starts recording again from the current view; ChangeStamp keeps counting and is not
            /// reset.
            /// </summary>
            void IHostTextChangesTracker.Reset()
            {
                // Clear caches and reset current state to match buffer
                this.originalSnapshot = this.textBuffer.CurrentSnapshot;
                this.changes.Clear();
                this.changedAll = false;
                this.containsRangeDeletions = false;
            }

            /// <summary>
            /// The handler is detached first, and the disposed flag stops recording if an event is
            /// already in flight.
            /// </summary>
            void IDisposable.Dispose()
            {
                if (this.textBuffer != null)
                {
                    this.textBuffer.BufferTextChanged -= OnTextBufferChanged;
                }
                this.shouldTrackChange = null;
                this.originalSnapshot = null;
                this.textBuffer = null;
                this.changes = null;
                this.disposed = true;
            }
        }

        /// <summary>
        /// Simple implementation of a text position type.
        /// </summary>
        private sealed class HostTextLocation : IHostTextLocation, IEquatable<IHostTextLocation>
        {
            /// <summary>
            /// 1-based line and 0-based column computed once in the constructor.
            /// </summary>
            private readonly int line;
            private readonly int column;

            /// <summary>
            /// Creates a new instance by calculating the line number and character for a given
            /// offset by retrieving information from a text snapshot.
            /// </summary>
            public HostTextLocation(ITextSnapshot snapshot, int offset)
            {
                // Offsets past the end are clamped to the end, so the location reports the last
                // position.
                if (offset > snapshot.Length)
                {
                    // This isn't really expected but if it does happen we need to detect it and
                    // correct it to avoid ArgumentOutOfRangeExceptions. The parser does check
                    // internally to make sure, but we're being safe here by checking always.
                    // This does appear to be able to happen in certain cases.
                    offset = snapshot.Length;
                }

                var textLine = snapshot.GetLineFromPosition(offset);
                // Converts the editor's 0-based line number to 1-based; the column is the distance
                // from the line start.
                this.line = textLine.LineNumber + 1;
                this.column = offset - (int)textLine.Start;
            }

            public override string ToString()
            {
                var self = (IHostTextLocation)this;
                return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", self.Line, self.Column);
            }

            public override bool Equals(object obj)
            {
                // Anything that is not an IHostTextLocation is passed as null and compares
                // unequal.
                return ((IEquatable<IHostTextLocation>)this).Equals(obj as IHostTextLocation);
            }

            public override int GetHashCode()
            {
                var self = (IHostTextLocation)this;
                // Combines line and column with XOR, matching Equals, which uses only those two
                // values.
                return self.Line.GetHashCode() ^ self.Column.GetHashCode();
            }

            int IHostTextLocation.Line
            {
                get { return this.line; }
            }

            int IHostTextLocation.Column
            {
                get { return this.column; }
            }

            bool IEquatable<IHostTextLocation>.Equals(IHostTextLocation other)
            {
                var self = (IHostTextLocation)this;
                // Only line and column are compared, so locations taken from different snapshots
                // can be equal.
                return self == other || (other != null && self.Line == other.Line && self.Column == other.Column);
            }
        }

        private sealed class DeferChangeDisposable : IDisposable
        {
            /// <summary>
            /// Cleared atomically on Dispose, so concurrent or repeated disposal removes only one
            /// deferred snapshot.
            /// </summary>
            private HostTextBuffer owningBuffer;

            internal DeferChangeDisposable(HostTextBuffer owningBuffer)
            {
                this.owningBuffer = owningBuffer;
            }

            void IDisposable.Dispose()
            {
                var buffer = Interlocked.Exchange(ref this.owningBuffer, null);
                if (buffer != null)
                {
                    buffer.RemoveDeferredSnapshot();
                }
            }
        }

        /// <summary>
        /// Read-only view over one fixed snapshot; it keeps no buffer lock and makes no disposal
        /// checks.
        /// </summary>
        private class FrozenTextBuffer : IHostReadOnlyTextBuffer
        {
            private ITextSnapshot snapshot;

            internal FrozenTextBuffer(ITextSnapshot snapshot)
            {
                this.snapshot = snapshot;
            }

            internal ITextSnapshot Snapshot
            {
                get { return this.snapshot; }
            }

            int IHostReadOnlyTextBuffer.Length
            {
                get { return snapshot.Length; }
            }

            IHostTextLocation IHostReadOnlyTextBuffer.GetLocation(int offset)
            {
                return new HostTextLocation(this.snapshot, offset);
            }

            int IHostReadOnlyTextBuffer.GetLineStartFromPosition(int offset)
            {
                var line = this.snapshot.GetLineFromPosition(offset);
                return line.Start.Position;
            }

            int IHostReadOnlyTextBuffer.GetPositionFromLine(int line)
            {
                var sourceLine = this.snapshot.GetLineFromLineNumber(line);
                if (sourceLine == null)
                {
                    return -1;
                }
                return sourceLine.Start.Position;
            }

            string IHostReadOnlyTextBuffer.GetText(int offset, int length)
            {
                return snapshot.GetText(offset, length);
            }

            IHostTextRange IHostReadOnlyTextBuffer.CreateRange(int offset, int length)
            {
                return new FrozenHostTextRange(
                    snapshot,
                    snapshot.CreateTrackingSpan(offset, length, SpanTrackingMode.EdgeExclusive, TrackingFidelityMode.UndoRedo));
            }

            /// <summary>
            /// A tracking range is pinned to this snapshot, and a frozen range is returned as it
            /// is, even if it came from another snapshot.
            /// </summary>
            IHostTextRange IHostReadOnlyTextBuffer.FreezeRange(IHostTextRange textRange)
            {
                var trackingTextRange = textRange as TrackingHostTextRange;
                if (trackingTextRange != null)
                {
                    return new FrozenHostTextRange(this.Snapshot, trackingTextRange.Span);
                }
                var frozenTextRange = textRange as FrozenHostTextRange;
                if (frozenTextRange != null)
                {
                    return frozenTextRange;
                }
                return ((IHostReadOnlyTextBuffer)this).CreateRange(textRange.Offset, textRange.Length);
            }

            IHostReadOnlyTextBuffer IHostReadOnlyTextBuffer.Freeze()
            {
                // The snapshot is already fixed, so freezing again returns the same object.
                return this;
            }

            public IHostTrackingPoint CreateTrackingPoint(int offset)
            {
                // A fixed snapshot has no live buffer to track, so tracking points are rejected.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reads a tracking span against one fixed snapshot; offset and length are computed on
        /// first access and then cached.
        /// </summary>
        private sealed class FrozenHostTextRange : IHostTextRange
        {
            private ITextSnapshot snapshot;
            private ITrackingSpan span;
            private IHostTextRange cachedSpan;

            public FrozenHostTextRange(ITextSnapshot snapshot, ITrackingSpan span)
            {
                this.snapshot = snapshot;
                this.span = span;
            }

            int IHostTextRange.Offset
            {
                get { return this.CacheSpan().Offset; }
            }

            int IHostTextRange.Length
            {
                get { return this.CacheSpan().Length; }
            }

            /// <summary>
            /// Maps only onto a buffer built on the same underlying editor buffer. A frozen target
            /// gets a new frozen range in its snapshot, a live wrapper gets a tracking range taken
            /// from its view snapshot, and any other target gets null.
            /// </summary>
            IHostTextRange IHostTextRange.MapToBuffer(IHostReadOnlyTextBuffer buffer)
            {
                var snapshotBuffer = buffer as FrozenTextBuffer;
                if (snapshotBuffer != null && ReferenceEquals(snapshotBuffer.Snapshot.TextBuffer, this.snapshot.TextBuffer))
                {
                    this.CacheSpan();
                    var newSpan = this.span.GetSpan(snapshotBuffer.Snapshot).Span;
                    ITrackingSpan trackingSpan = snapshotBuffer.Snapshot.CreateTrackingSpan(newSpan, SpanTrackingMode.EdgeExclusive);
                    return new FrozenHostTextRange(snapshotBuffer.Snapshot, trackingSpan);
                }

                var liveTextBuffer = buffer as HostTextBuffer;
                if (liveTextBuffer != null && ReferenceEquals(liveTextBuffer.buffer, this.snapshot.TextBuffer))
                {
                    liveTextBuffer.CheckDisposed();
                    this.CacheSpan();
                    var newSpan = this.span.GetSpan(liveTextBuffer.CurrentSnapshot).Span;
                    return new TrackingHostTextRange(liveTextBuffer, newSpan.Start, newSpan.Length);
                }

                return null;
            }

            /// <summary>
            /// Resolves the span against the stored snapshot once, so later reads never depend on
            /// edits.
            /// </summary>
            private IHostTextRange CacheSpan()
            {
                if (this.cachedSpan == null)
                {
                    var span = this.span.GetSpan(this.snapshot).Span;
                    this.cachedSpan = new SimpleHostTextRange(span.Start, span.Length);
                }
                return this.cachedSpan;
            }

            public override string ToString()
            {
                var self = (IHostTextRange)this;
                return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", self.Offset, self.Length);
            }
        }

        /// <summary>
        /// Plain offset/length pair with no snapshot, so it cannot be mapped to a buffer.
        /// </summary>
        private sealed class SimpleHostTextRange : IHostTextRange
        {
            private int offset;
            private int length;

            internal SimpleHostTextRange(int offset, int length)
            {
                this.offset = offset;
                this.length = length;
            }

            /// <summary>
            /// Null-tolerant: if either range is null, the other is returned. Otherwise the result
            /// spans from the lower start to the higher end, including any gap; for example, (5,
            /// len 3) and (12, len 2) give offset 5, length 9.
            /// </summary>
            internal static IHostTextRange Union(IHostTextRange range, IHostTextRange other)
            {
                if (range == null)
                {
                    return other;
                }
                if (other == null)
                {
                    return range;
                }

                var offset = Math.Min(range.Offset, other.Offset);
                var end = Math.Max(range.Offset + range.Length, other.Offset + other.Length);
                return new SimpleHostTextRange(offset, end - offset);
            }

            int IHostTextRange.Offset
            {
                get { return this.offset; }
            }

            int IHostTextRange.Length
            {
                get { return this.length; }
            }

            IHostTextRange IHostTextRange.MapToBuffer(IHostReadOnlyTextBuffer hostTextBuffer)
            {
                // Without a snapshot there is nothing to map, so null is returned.
                return null;
            }

            public override string ToString()
            {
                var self = (IHostTextRange)this;
                return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", self.Offset, self.Length);
            }
        }

        /// <summary>
        /// Tracks a span through edits; Offset and Length are recomputed on every access against
        /// the owning wrapper's view snapshot, so their values change as that view moves.
        /// </summary>
        private sealed class TrackingHostTextRange : IHostTextRange
        {
            private HostTextBuffer buffer;
            private ITrackingSpan span;

            internal TrackingHostTextRange(HostTextBuffer buffer, int offset, int length)
            {
                this.buffer = buffer;
                // EdgeExclusive keeps text inserted at either edge outside the range, and UndoRedo
                // fidelity lets the span return to its earlier extent when an edit is undone.
                this.span = buffer.CurrentSnapshot.CreateTrackingSpan(offset, length, SpanTrackingMode.EdgeExclusive, TrackingFidelityMode.UndoRedo);
            }

            internal ITrackingSpan Span
            {
                get { return this.span; }
            }

            int IHostTextRange.Offset
            {
                get { return this.span.GetStartPoint(buffer.CurrentSnapshot).Position; }
            }

            int IHostTextRange.Length
            {
                get { return this.span.GetSpan(buffer.CurrentSnapshot).Length; }
            }

            /// <summary>
            /// A frozen target built on the same editor buffer receives a frozen copy in its
            /// snapshot, the owning wrapper gets this range back, and any other target gets null.
            /// </summary>
            IHostTextRange IHostTextRange.MapToBuffer(IHostReadOnlyTextBuffer buffer)
            {
                var snapshotBuffer = buffer as FrozenTextBuffer;
                if (snapshotBuffer != null && ReferenceEquals(snapshotBuffer.Snapshot.TextBuffer, this.buffer.buffer))
                {
                    var newSpan = this.span.GetSpan(snapshotBuffer.Snapshot).Span;
                    ITrackingSpan trackingSpan = snapshotBuffer.Snapshot.CreateTrackingSpan(newSpan, SpanTrackingMode.EdgeExclusive);
                    return new FrozenHostTextRange(snapshotBuffer.Snapshot, trackingSpan);
                }

                var liveTextBuffer = buffer as HostTextBuffer;
                if (liveTextBuffer != null && ReferenceEquals(liveTextBuffer, this.buffer))
                {
                    return this;
                }

                return null;
            }

            public override string ToString()
            {
                var self = (IHostTextRange)this;
                return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", self.Offset, self.Length);
            }
        }

        /// <summary>
        /// Class for host tracking positions in text buffer after changes have been made, including reporting new position
        /// in case of edits before the tracked position
        /// </summary>
        internal sealed class HostTrackingPoint : IHostTrackingPoint
        {
            /// <summary>
            /// Tracking point on the live editor buffer, unaffected by suspension or deferral in
            /// the wrapper.
            /// </summary>
            private ITrackingPoint genuineTrackingPoint;

            public HostTrackingPoint(ITextBuffer genuineBuffer, int offset)
            {
                // Negative tracking keeps the point before text inserted exactly at its offset,
                // while edits earlier in the buffer move it.
                genuineTrackingPoint = genuineBuffer.CurrentSnapshot.CreateTrackingPoint(offset, PointTrackingMode.Negative);
            }

            public int GetCurrentOffset()
            {
                // Always resolved against the live buffer's current snapshot.
                return genuineTrackingPoint.GetPosition(genuineTrackingPoint.TextBuffer.CurrentSnapshot);
            }
        }
    }
}
