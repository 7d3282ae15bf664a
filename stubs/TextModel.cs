/*
 * Stand-in for the editor's text model (Microsoft.VisualStudio.Text, .Text.Editor and .Utilities),
 * which the IDE hands in and which can't be had here. Only the members the library calls, plus
 * TextBuffer, TextDocument and TextEditorOptions: the concrete buffer, document and options that the
 * IDE host would hand in. Snapshots are immutable and numbered; an edit applies all its changes
 * against the snapshot it started from and raises ChangedHighPriority, then Changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Utilities;

namespace Microsoft.VisualStudio.Utilities
{
    public interface IPropertyOwner
    {
        PropertyCollection Properties { get; }
    }

    public class PropertyCollection
    {
        private readonly Dictionary<object, object> properties = new Dictionary<object, object>();

        public object this[object key]
        {
            get { return this.properties[key]; }
            set { this.properties[key] = value; }
        }

        public bool TryGetProperty<TProperty>(object key, out TProperty property)
        {
            if (this.properties.TryGetValue(key, out var value) && value is TProperty typed)
            {
                property = typed;
                return true;
            }
            property = default(TProperty);
            return false;
        }
    }
}

namespace Microsoft.VisualStudio.Text.Editor
{
    public class EditorOptionKey<T>
    {
        public EditorOptionKey(string name, T defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        public string Name { get; }

        public T DefaultValue { get; }
    }

    public static class DefaultOptions
    {
        public static readonly EditorOptionKey<int> TabSizeOptionId = new EditorOptionKey<int>("Tabs/TabSize", 4);
        public static readonly EditorOptionKey<int> IndentSizeOptionId = new EditorOptionKey<int>("Tabs/IndentSize", 4);
        public static readonly EditorOptionKey<bool> ConvertTabsToSpacesOptionId = new EditorOptionKey<bool>("Tabs/ConvertTabsToSpaces", true);
    }

    public interface IEditorOptions
    {
        T GetOptionValue<T>(EditorOptionKey<T> key);
    }

    /// <summary>Options set by the host; unset options give the key's default.</summary>
    public class TextEditorOptions : IEditorOptions
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetOptionValue<T>(EditorOptionKey<T> key, T value) => this.values[key.Name] = value;

        public T GetOptionValue<T>(EditorOptionKey<T> key) =>
            this.values.TryGetValue(key.Name, out var value) ? (T)value : key.DefaultValue;
    }
}

namespace Microsoft.VisualStudio.Text
{
    public enum SpanTrackingMode { EdgeExclusive, EdgeInclusive, EdgePositive, EdgeNegative }

    public enum PointTrackingMode { Positive, Negative }

    public enum TrackingFidelityMode { Forward, Backward, UndoRedo }

    public sealed class EditOptions
    {
        public static readonly EditOptions None = new EditOptions();
    }

    public struct Span
    {
        public Span(int start, int length)
        {
            if (start < 0 || length < 0)
            {
                throw new ArgumentOutOfRangeException(start < 0 ? nameof(start) : nameof(length));
            }
            Start = start;
            Length = length;
        }

        public int Start { get; }

        public int Length { get; }

        public int End => Start + Length;

        public override string ToString() => "[" + Start + ".." + End + ")";
    }

    public struct SnapshotPoint
    {
        /// <summary>
        /// This stub stores any snapshot and position as given, unlike the editor's SnapshotPoint,
        /// which throws ArgumentNullException for a null snapshot and ArgumentOutOfRangeException
        /// for a position below zero or past the snapshot's length.
        /// </summary>
        public SnapshotPoint(ITextSnapshot snapshot, int position)
        {
            Snapshot = snapshot;
            Position = position;
        }

        public ITextSnapshot Snapshot { get; }

        public int Position { get; }

        public static implicit operator int(SnapshotPoint point) => point.Position;

        public override string ToString() => Position.ToString();
    }

    public struct SnapshotSpan
    {
        public SnapshotSpan(ITextSnapshot snapshot, int start, int length)
            : this(snapshot, new Span(start, length))
        {
        }

        /// <summary>
        /// A null snapshot fails here with a NullReferenceException from reading its Length, unlike
        /// the editor, which throws ArgumentNullException.
        /// </summary>
        public SnapshotSpan(ITextSnapshot snapshot, Span span)
        {
            if (span.End > snapshot.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(span));
            }
            Snapshot = snapshot;
            Span = span;
        }

        public ITextSnapshot Snapshot { get; }

        public Span Span { get; }

        public SnapshotPoint Start => new SnapshotPoint(Snapshot, Span.Start);

        public int Length => Span.Length;

        public static implicit operator Span(SnapshotSpan snapshotSpan) => snapshotSpan.Span;

        /// <summary>
        /// The target snapshot is not checked to come from the same buffer, unlike the editor,
        /// which throws ArgumentException for a snapshot of another buffer.
        /// </summary>
        public SnapshotSpan TranslateTo(ITextSnapshot targetSnapshot, SpanTrackingMode spanTrackingMode) =>
            new SnapshotSpan(targetSnapshot, Tracking.MapSpan(Span, Snapshot.Version, targetSnapshot.Version, spanTrackingMode));
    }

    public interface ITextChange
    {
        int OldPosition { get; }
        int OldLength { get; }
        int NewPosition { get; }
        int NewLength { get; }
        string NewText { get; }
        Span OldSpan { get; }
    }

    public interface INormalizedTextChangeCollection : IReadOnlyList<ITextChange>
    {
    }

    public interface ITextVersion
    {
        int VersionNumber { get; }
        int ReiteratedVersionNumber { get; }

        /// <summary>The changes that lead from this version to Next; null while this is the newest.</summary>
        INormalizedTextChangeCollection Changes { get; }
        ITextVersion Next { get; }
        ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode);
    }

    public interface ITextSnapshotLine
    {
        int LineNumber { get; }
        SnapshotPoint Start { get; }
    }

    public interface ITrackingPoint
    {
        ITextBuffer TextBuffer { get; }
        int GetPosition(ITextSnapshot snapshot);
    }

    public interface ITrackingSpan
    {
        SnapshotSpan GetSpan(ITextSnapshot snapshot);
        SnapshotPoint GetStartPoint(ITextSnapshot snapshot);
        SnapshotPoint GetEndPoint(ITextSnapshot snapshot);
    }

    public interface ITextSnapshot
    {
        ITextBuffer TextBuffer { get; }
        ITextVersion Version { get; }
        int Length { get; }
        int LineCount { get; }
        string GetText();
        string GetText(int startIndex, int length);
        string GetText(Span span);
        ITextSnapshotLine GetLineFromPosition(int position);

        /// <summary>The line, or null when the number is not a line of this snapshot.</summary>
        ITextSnapshotLine GetLineFromLineNumber(int lineNumber);
        ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode);
        ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode);
        ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity);
        ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode);
    }

    public interface ITextEdit : IDisposable
    {
        ITextSnapshot Snapshot { get; }
        bool Replace(int startPosition, int charsToReplace, string replaceWith);
        bool Replace(Span replaceSpan, string replaceWith);
        ITextSnapshot Apply();
    }

    public class TextSnapshotChangedEventArgs : EventArgs
    {
        public TextSnapshotChangedEventArgs(ITextSnapshot before, ITextSnapshot after, object editTag)
        {
            Before = before;
            After = after;
            EditTag = editTag;
        }

        public ITextSnapshot Before { get; }

        public ITextSnapshot After { get; }

        public object EditTag { get; }
    }

    public class TextContentChangedEventArgs : TextSnapshotChangedEventArgs
    {
        public TextContentChangedEventArgs(ITextSnapshot before, ITextSnapshot after, object editTag)
            : base(before, after, editTag)
        {
        }

        public INormalizedTextChangeCollection Changes => Before.Version.Changes;
    }

    public class ContentTypeChangedEventArgs : TextSnapshotChangedEventArgs
    {
        public ContentTypeChangedEventArgs(ITextSnapshot before, ITextSnapshot after, object editTag)
            : base(before, after, editTag)
        {
        }
    }

    public interface ITextBuffer : IPropertyOwner
    {
        ITextSnapshot CurrentSnapshot { get; }
        event EventHandler<TextContentChangedEventArgs> ChangedHighPriority;
        event EventHandler<TextContentChangedEventArgs> Changed;
        event EventHandler<ContentTypeChangedEventArgs> ContentTypeChanged;
        ITextEdit CreateEdit();
        ITextEdit CreateEdit(EditOptions options, int? reiteratedVersionNumber, object editTag);
        ITextSnapshot Replace(Span replaceSpan, string replaceWith);
        bool IsReadOnly(int position);
    }

    public interface ITextDocument
    {
        bool IsDirty { get; }
        void UpdateDirtyState(bool isDirty, DateTime lastContentModifiedTime);
    }

    /// <summary>The document the host keeps in a buffer's properties under typeof(ITextDocument).</summary>
    public class TextDocument : ITextDocument
    {
        public bool IsDirty { get; private set; }

        public DateTime LastContentModifiedTime { get; private set; }

        public void UpdateDirtyState(bool isDirty, DateTime lastContentModifiedTime)
        {
            IsDirty = isDirty;
            LastContentModifiedTime = lastContentModifiedTime;
        }
    }

    /// <summary>The editor buffer that the host hands in, created here from a string.</summary>
    public class TextBuffer : ITextBuffer
    {
        public TextBuffer(string text)
        {
            CurrentSnapshot = new TextSnapshot(this, new TextVersion(this, 0, 0), text);
        }

        public ITextSnapshot CurrentSnapshot { get; private set; }

        public PropertyCollection Properties { get; } = new PropertyCollection();

        /// <summary>Set by the host to make the whole buffer read-only.</summary>
        public bool ReadOnly { get; set; }

        public event EventHandler<TextContentChangedEventArgs> ChangedHighPriority;

        public event EventHandler<TextContentChangedEventArgs> Changed;

        public event EventHandler<ContentTypeChangedEventArgs> ContentTypeChanged;

        public ITextEdit CreateEdit() => CreateEdit(EditOptions.None, null, null);

        /// <summary>
        /// Any number of edits may be open at once here, and only the second Apply fails, because
        /// the buffer's snapshot no longer matches; the editor throws InvalidOperationException as
        /// soon as an edit is created while another is in progress.
        /// </summary>
        public ITextEdit CreateEdit(EditOptions options, int? reiteratedVersionNumber, object editTag) =>
            new TextEdit(this, CurrentSnapshot, reiteratedVersionNumber, editTag);

        public ITextSnapshot Replace(Span replaceSpan, string replaceWith)
        {
            using (var edit = CreateEdit())
            {
                edit.Replace(replaceSpan, replaceWith);
                return edit.Apply();
            }
        }

        /// <summary>
        /// Read-only regions are not modelled, so every position gives the buffer-wide ReadOnly
        /// flag.
        /// </summary>
        public bool IsReadOnly(int position) => ReadOnly;

        internal ITextSnapshot Apply(TextEdit edit, List<TextChange> replacements)
        {
            if (replacements.Count == 0)
            {
                return edit.Snapshot;
            }
            if (ReadOnly)
            {
                throw new InvalidOperationException("The buffer is read-only.");
            }
            if (!ReferenceEquals(edit.Snapshot, CurrentSnapshot))
            {
                throw new InvalidOperationException("The buffer changed after the edit was created.");
            }
            var before = (TextSnapshot)CurrentSnapshot;
            var changes = TextChange.Normalize(before.Text, replacements);
            var text = new System.Text.StringBuilder(before.Text);
            foreach (var change in changes)
            {
                text.Remove(change.NewPosition, change.OldLength).Insert(change.NewPosition, change.NewText);
            }
            var version = before.TextVersion.CreateNext(changes, edit.ReiteratedVersionNumber);
            var after = new TextSnapshot(this, version, text.ToString());
            CurrentSnapshot = after;
            var args = new TextContentChangedEventArgs(before, after, edit.EditTag);
            ChangedHighPriority?.Invoke(this, args);
            Changed?.Invoke(this, args);
            return after;
        }
    }

    internal sealed class TextEdit : ITextEdit
    {
        private readonly TextBuffer buffer;
        private readonly List<TextChange> replacements = new List<TextChange>();

        internal TextEdit(TextBuffer buffer, ITextSnapshot snapshot, int? reiteratedVersionNumber, object editTag)
        {
            this.buffer = buffer;
            Snapshot = snapshot;
            ReiteratedVersionNumber = reiteratedVersionNumber;
            EditTag = editTag;
        }

        public ITextSnapshot Snapshot { get; }

        internal int? ReiteratedVersionNumber { get; }

        internal object EditTag { get; }

        public bool Replace(int startPosition, int charsToReplace, string replaceWith) =>
            Replace(new Span(startPosition, charsToReplace), replaceWith);

        /// <summary>
        /// This always returns true and records the change even on a read-only buffer, where the
        /// later Apply throws; the editor's Replace instead returns false for a span that is
        /// read-only and leaves it unchanged.
        /// </summary>
        public bool Replace(Span replaceSpan, string replaceWith)
        {
            if (replaceSpan.End > Snapshot.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(replaceSpan));
            }
            this.replacements.Add(new TextChange(replaceSpan.Start, replaceSpan.Length, 0, replaceWith ?? string.Empty));
            return true;
        }

        /// <summary>
        /// Nothing marks the edit as finished, so Replace and Apply can still be called after
        /// Apply, unlike the editor, which throws InvalidOperationException once an edit has been
        /// applied or cancelled.
        /// </summary>
        public ITextSnapshot Apply() => this.buffer.Apply(this, this.replacements);

        public void Dispose()
        {
        }
    }

    internal sealed class TextChange : ITextChange
    {
        internal TextChange(int oldPosition, int oldLength, int newPosition, string newText)
        {
            OldPosition = oldPosition;
            OldLength = oldLength;
            NewPosition = newPosition;
            NewText = newText;
        }

        public int OldPosition { get; }

        public int OldLength { get; }

        public int NewPosition { get; }

        public int NewLength => NewText.Length;

        public string NewText { get; }

        public Span OldSpan => new Span(OldPosition, OldLength);

        /// <summary>
        /// Sorts the replacements by position, merges those that touch, and gives each its position
        /// in the new text.
        /// </summary>
        internal static TextChange[] Normalize(string oldText, List<TextChange> replacements)
        {
            var merged = new List<TextChange>();
            foreach (var change in replacements.OrderBy(c => c.OldPosition).ThenBy(c => c.OldLength))
            {
                var last = merged.Count > 0 ? merged[merged.Count - 1] : null;
                if (last != null && change.OldPosition < last.OldPosition + last.OldLength)
                {
                    throw new InvalidOperationException("Overlapping changes in one edit.");
                }
                if (last != null && change.OldPosition == last.OldPosition + last.OldLength)
                {
                    merged[merged.Count - 1] = new TextChange(last.OldPosition, last.OldLength + change.OldLength, 0, last.NewText + change.NewText);
                }
                else
                {
                    merged.Add(change);
                }
            }
            var delta = 0;
            var result = new TextChange[merged.Count];
            for (var i = 0; i < merged.Count; i++)
            {
                var change = merged[i];
                result[i] = new TextChange(change.OldPosition, change.OldLength, change.OldPosition + delta, change.NewText);
                delta += change.NewLength - change.OldLength;
            }
            return result;
        }
    }

    internal sealed class NormalizedTextChangeCollection : INormalizedTextChangeCollection
    {
        private readonly ITextChange[] changes;

        internal NormalizedTextChangeCollection(ITextChange[] changes)
        {
            this.changes = changes;
        }

        public ITextChange this[int index] => this.changes[index];

        public int Count => this.changes.Length;

        public IEnumerator<ITextChange> GetEnumerator() => ((IEnumerable<ITextChange>)this.changes).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class TextVersion : ITextVersion
    {
        internal TextVersion(ITextBuffer buffer, int versionNumber, int reiteratedVersionNumber)
        {
            TextBuffer = buffer;
            VersionNumber = versionNumber;
            ReiteratedVersionNumber = reiteratedVersionNumber;
        }

        internal ITextBuffer TextBuffer { get; }

        public int VersionNumber { get; }

        public int ReiteratedVersionNumber { get; }

        public INormalizedTextChangeCollection Changes { get; private set; }

        public ITextVersion Next { get; private set; }

        internal TextVersion CreateNext(ITextChange[] changes, int? reiteratedVersionNumber)
        {
            var next = new TextVersion(TextBuffer, VersionNumber + 1, reiteratedVersionNumber ?? VersionNumber + 1);
            Changes = new NormalizedTextChangeCollection(changes);
            Next = next;
            return next;
        }

        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) =>
            new TrackingSpan(this, span, trackingMode);
    }

    internal sealed class TextSnapshotLine : ITextSnapshotLine
    {
        internal TextSnapshotLine(ITextSnapshot snapshot, int lineNumber, int start)
        {
            LineNumber = lineNumber;
            Start = new SnapshotPoint(snapshot, start);
        }

        public int LineNumber { get; }

        public SnapshotPoint Start { get; }
    }

    internal sealed class TextSnapshot : ITextSnapshot
    {
        private readonly int[] lineStarts;

        internal TextSnapshot(ITextBuffer buffer, TextVersion version, string text)
        {
            TextBuffer = buffer;
            TextVersion = version;
            Text = text;
            var starts = new List<int> { 0 };
            for (var i = 0; i < text.Length; i++)
            {
                // Only '\n', '\r' and the pair "\r\n" end a line here; the editor also treats
                // U+0085, U+2028 and U+2029 as line breaks, so text holding them has fewer lines
                // in this stub.
                if (text[i] == '\n' || (text[i] == '\r' && (i + 1 == text.Length || text[i + 1] != '\n')))
                {
                    starts.Add(i + 1);
                }
            }
            this.lineStarts = starts.ToArray();
        }

        internal string Text { get; }

        internal TextVersion TextVersion { get; }

        public ITextBuffer TextBuffer { get; }

        public ITextVersion Version => TextVersion;

        public int Length => Text.Length;

        public int LineCount => this.lineStarts.Length;

        public string GetText() => Text;

        public string GetText(int startIndex, int length) => Text.Substring(startIndex, length);

        public string GetText(Span span) => GetText(span.Start, span.Length);

        public ITextSnapshotLine GetLineFromPosition(int position)
        {
            if (position < 0 || position > Length)
            {
                throw new ArgumentOutOfRangeException(nameof(position));
            }
            var index = Array.BinarySearch(this.lineStarts, position);
            return GetLineFromLineNumber(index >= 0 ? index : ~index - 1);
        }

        /// <summary>
        /// For a number outside 0 to LineCount - 1 this gives null, unlike the editor, which throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ITextSnapshotLine GetLineFromLineNumber(int lineNumber) =>
            lineNumber < 0 || lineNumber >= LineCount ? null : new TextSnapshotLine(this, lineNumber, this.lineStarts[lineNumber]);

        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode) =>
            new TrackingPoint(TextVersion, position, trackingMode);

        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) =>
            CreateTrackingSpan(new Span(start, length), trackingMode);

        /// <summary>
        /// The trackingFidelity argument is ignored, so a span made with UndoRedo fidelity tracks
        /// like any other here; in the editor such a span returns to its earlier extent when the
        /// edit that changed it is undone.
        /// </summary>
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) =>
            CreateTrackingSpan(new Span(start, length), trackingMode);

        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) =>
            new TrackingSpan(TextVersion, new SnapshotSpan(this, span).Span, trackingMode);
    }

    internal sealed class TrackingPoint : ITrackingPoint
    {
        private readonly ITextVersion version;
        private readonly int position;
        private readonly PointTrackingMode mode;

        internal TrackingPoint(TextVersion version, int position, PointTrackingMode mode)
        {
            // Only a negative position is refused; the editor also throws
            // ArgumentOutOfRangeException for a position past the snapshot's length, which this
            // stub accepts and later maps as though it lay at or beyond the end.
            if (position < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(position));
            }
            this.version = version;
            this.position = position;
            this.mode = mode;
            TextBuffer = version.TextBuffer;
        }

        public ITextBuffer TextBuffer { get; }

        /// <summary>
        /// The snapshot is not checked to come from this point's buffer, unlike the editor, which
        /// throws ArgumentException for a snapshot of another buffer.
        /// </summary>
        public int GetPosition(ITextSnapshot snapshot) =>
            Tracking.MapPoint(this.position, this.version, snapshot.Version, this.mode == PointTrackingMode.Positive);
    }

    internal sealed class TrackingSpan : ITrackingSpan
    {
        private readonly ITextVersion version;
        private readonly Span span;
        private readonly SpanTrackingMode mode;

        internal TrackingSpan(ITextVersion version, Span span, SpanTrackingMode mode)
        {
            this.version = version;
            this.span = span;
            this.mode = mode;
        }

        public SnapshotSpan GetSpan(ITextSnapshot snapshot) =>
            new SnapshotSpan(snapshot, Tracking.MapSpan(this.span, this.version, snapshot.Version, this.mode));

        public SnapshotPoint GetStartPoint(ITextSnapshot snapshot) => GetSpan(snapshot).Start;

        public SnapshotPoint GetEndPoint(ITextSnapshot snapshot)
        {
            var span = GetSpan(snapshot);
            return new SnapshotPoint(snapshot, span.Span.End);
        }
    }

    /// <summary>Moves positions through the changes between two versions of one buffer, in either direction.</summary>
    internal static class Tracking
    {
        internal static Span MapSpan(Span span, ITextVersion from, ITextVersion to, SpanTrackingMode mode)
        {
            var startPositive = mode == SpanTrackingMode.EdgeExclusive || mode == SpanTrackingMode.EdgePositive;
            var endPositive = mode == SpanTrackingMode.EdgeInclusive || mode == SpanTrackingMode.EdgePositive;
            var start = MapPoint(span.Start, from, to, startPositive);
            var end = MapPoint(span.End, from, to, endPositive);
            return new Span(start, Math.Max(0, end - start));
        }

        internal static int MapPoint(int position, ITextVersion from, ITextVersion to, bool positive)
        {
            if (from.VersionNumber <= to.VersionNumber)
            {
                for (var version = from; version.VersionNumber < to.VersionNumber; version = version.Next)
                {
                    position = MapThrough(position, version.Changes, positive, forward: true);
                }
                return position;
            }
            var steps = new List<ITextVersion>();
            for (var version = to; version.VersionNumber < from.VersionNumber; version = version.Next)
            {
                steps.Add(version);
            }
            for (var i = steps.Count - 1; i >= 0; i--)
            {
                position = MapThrough(position, steps[i].Changes, positive, forward: false);
            }
            return position;
        }

        private static int MapThrough(int position, INormalizedTextChangeCollection changes, bool positive, bool forward)
        {
            var delta = 0;
            foreach (var change in changes)
            {
                var start = forward ? change.OldPosition : change.NewPosition;
                var length = forward ? change.OldLength : change.NewLength;
                var newStart = forward ? change.NewPosition : change.OldPosition;
                var newLength = forward ? change.NewLength : change.OldLength;
                if (position < start)
                {
                    break;
                }
                if (position <= start + length)
                {
                    var atStart = position == start && length > 0;
                    var atEnd = position == start + length && length > 0;
                    return atStart || (!atEnd && !positive) ? newStart : newStart + newLength;
                }
                delta += newLength - length;
            }
            return position + delta;
        }
    }
}
