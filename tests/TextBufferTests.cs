/*
 * Drives the IHostTextBuffer that HostTextBufferFactory builds over an editor TextBuffer. It
 * checks text and line queries, single and batched edits, change events with deferral and
 * suspension, and change trackers. It also covers tracking ranges and points against frozen
 * copies, editor options, the remotable wrapper buffer and disposal. Each test keeps the editor
 * buffer from Create so it can edit it, set its properties or make it read-only, then observe how
 * the host view follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.DesignTools.DesignerContract;
using Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Xunit;

namespace Microsoft.VisualStudio.DesignTools.Tests
{
    public class TextBufferTests
    {
        /// <summary>
        /// Returns the host wrapper and also hands back the editor buffer it wraps, so tests can
        /// change the text or properties directly underneath it.
        /// </summary>
        private static IHostTextBuffer Create(string text, out TextBuffer editorBuffer)
        {
            editorBuffer = new TextBuffer(text);
            return HostTextBufferFactory.CreateHostTextBuffer(editorBuffer);
        }

        [Fact]
        public void ReadsTextLinesAndLocations()
        {
            // The offsets are a=0, b=1, \r\n=2-3, c=4, d=5, \n=6 and e=7, so the lines start at 0,
            // 4 and 7 and the length is 8.
            var buffer = Create("ab\r\ncd\ne", out _);
            Assert.Equal(8, buffer.Length);
            Assert.Equal("cd", buffer.GetText(4, 2));
            Assert.Equal(3, buffer.CurrentSnapshot.LineCount);
            Assert.Equal(1, buffer.CurrentSnapshot.GetLineFromPosition(5));
            Assert.Equal(7, buffer.CurrentSnapshot.GetLineStartFromLine(2));
            // Asking the snapshot for the start of the line past the end returns the length 8,
            // whereas GetPositionFromLine(3) below returns -1.
            Assert.Equal(8, buffer.CurrentSnapshot.GetLineStartFromLine(3));
            // Locations print a one-based line and a zero-based column: position 5 is d, one
            // character into the second line. An offset past the end is clamped to the end of the
            // last line, which gives [3, 1].
            Assert.Equal("[2, 1]", buffer.GetLocation(5).ToString());
            Assert.Equal("[3, 1]", buffer.GetLocation(50).ToString());
            Assert.Equal(4, buffer.GetLineStartFromPosition(5));
            Assert.Equal(7, buffer.GetPositionFromLine(2));
            Assert.Equal(-1, buffer.GetPositionFromLine(3));
        }

        [Fact]
        public void EditsAreAppliedAndEqualTextIsSkipped()
        {
            var buffer = Create("0123456789", out var editorBuffer);
            buffer.SetText(2, 2, "ab");
            var version = buffer.CurrentSnapshot.Version;
            // Replacing text with identical text makes no edit, so the snapshot version stays the
            // same.
            buffer.SetText(2, 2, "ab");
            Assert.Equal(version, buffer.CurrentSnapshot.Version);
            // With false, every offset refers to the text before the batch. Offset 9 still
            // addresses the final 9, even though the first edit made the text two characters
            // longer.
            buffer.SetBatchText(new[] { new HostSetTextInfo(0, 1, "xyz"), new HostSetTextInfo(9, 1, "!") }, false);
            Assert.Equal("xyz1ab45678!", buffer.GetText(0, buffer.Length));
            // With true, each offset refers to the text after the earlier edits. Once xyz becomes
            // X the text is X1ab45678!, so offset 9 is the '!'.
            buffer.SetBatchText(new[] { new HostSetTextInfo(0, 3, "X"), new HostSetTextInfo(9, 1, "?") }, true);
            Assert.Equal("X1ab45678?", buffer.GetText(0, buffer.Length));
            editorBuffer.ReadOnly = true;
            Assert.True(buffer.IsReadOnly);
        }

        [Fact]
        public void DirtyStateComesFromTheDocument()
        {
            var buffer = Create("a", out var editorBuffer);
            // MarkDirty has no effect until an ITextDocument is stored in the editor buffer's
            // properties.
            buffer.MarkDirty();
            Assert.False(buffer.IsDirty);
            editorBuffer.Properties[typeof(ITextDocument)] = new TextDocument();
            buffer.MarkDirty();
            Assert.True(buffer.IsDirty);
        }

        [Fact]
        public void TextChangedMergesRangesAndDeferChangeKeepsOldView()
        {
            var buffer = Create("0123456789", out _);
            var ranges = new List<string>();
            IDisposable deferral = null;
            buffer.TextChanged += (s, e) =>
            {
                ranges.Add(string.Join(" ", e.ChangedRanges));
                // Deferring keeps the host buffer showing the old text until the returned handle
                // is disposed.
                deferral = e.DeferChange();
            };
            // The two edits arrive as one event with a single range at offset 1 of length 6, which
            // covers x345yy in the new text.
            buffer.SetBatchText(new[] { new HostSetTextInfo(1, 2, "x"), new HostSetTextInfo(6, 0, "yy") }, false);
            Assert.Equal(new[] { "[1, 6]" }, ranges);
            Assert.Equal("0123456789", buffer.GetText(0, buffer.Length));
            deferral.Dispose();
            Assert.Equal("0x345yy6789", buffer.GetText(0, buffer.Length));
        }

        [Fact]
        public void SuspendedChangesAreReplayedOnDispose()
        {
            var buffer = Create("abc", out var editorBuffer);
            var raised = 0;
            buffer.TextChanged += (s, e) => raised++;
            // Edits made during suspension raise no TextChanged and leave the host text unchanged.
            // Ending the inner suspension releases nothing while the outer one is still active.
            var outer = buffer.SuspendChanges(false);
            editorBuffer.Replace(new Span(0, 0), "1");
            using (buffer.SuspendChanges(true))
            {
                editorBuffer.Replace(new Span(0, 0), "2");
            }
            Assert.Equal(0, raised);
            Assert.Equal("abc", buffer.GetText(0, buffer.Length));
            // Ending the outer suspension replays one event per edit, and the second Dispose
            // raises nothing more.
            outer.Dispose();
            outer.Dispose();
            Assert.Equal(2, raised);
            Assert.Equal("21abc", buffer.GetText(0, buffer.Length));
        }

        [Fact]
        public void TrackerRecordsChangesAgainstTheOriginalText()
        {
            var buffer = Create("line1\nline2\nline3", out _);
            using (var tracker = buffer.RecordChanges(null))
            {
                Assert.False(tracker.HasChanged);
                // line2 becomes L2 and then ++ is prepended, giving ++line1\nL2\nline3 with length
                // 16. Shrinking five characters to two makes ContainsRangeDeletions true.
                buffer.SetText(6, 5, "L2");
                buffer.SetText(0, 0, "++");
                Assert.True(tracker.HasChanged);
                Assert.True(tracker.ContainsRangeDeletions);
                // The single range spans both edits, from 0 to the end of L2. The separate ranges
                // come in edit order, with L2 now at offset 8 after the prepend.
                Assert.Equal("[0, 10]", tracker.CreateChangeRange().ToString());
                Assert.Equal(new[] { "[8, 2]", "[0, 2]" }, tracker.CreateChangeRanges().Select(r => r.ToString()));
                Assert.Equal(13, tracker.GetOffsetInOriginalReference(3, 2));
                // Past the end of the text, the mapped offset is the current length minus one.
                Assert.Equal(buffer.Length - 1, tracker.GetOffsetInOriginalReference(9, 0));
                Assert.True(tracker.IsChangedFromOriginalReference(2, 1));
                Assert.False(tracker.IsChangedFromOriginalReference(3, 1));
                // Reset clears the recorded changes. After it, a batch edit reports a range over
                // the whole buffer.
                tracker.Reset();
                Assert.False(tracker.HasChanged);
                buffer.SetBatchText(new[] { new HostSetTextInfo(0, 1, "a"), new HostSetTextInfo(5, 1, "b") }, false);
                Assert.Equal("[0, " + buffer.Length + "]", tracker.CreateChangeRange().ToString());
            }
            // With a predicate that returns false, the tracker records nothing.
            var ignored = buffer.RecordChanges(() => false);
            buffer.SetText(0, 1, "z");
            Assert.False(ignored.HasChanged);
        }

        [Fact]
        public void RangesAndPointsTrackEditsAndFreeze()
        {
            var buffer = Create("0123456789", out _);
            var range = buffer.CreateRange(2, 3);
            var frozenRange = buffer.FreezeRange(range);
            var point = buffer.CreateTrackingPoint(5);
            var snapshotPoint = buffer.CurrentSnapshot.CreateTrackingPoint(5);
            var frozen = buffer.Freeze();
            // Inserting ab at 0 moves the range to offset 4 and the point to 7. The ! inserted at
            // 7 lands just after the range's end and at the point, so the range does not grow and
            // the point does not move.
            buffer.SetText(0, 0, "ab");
            buffer.SetText(7, 0, "!");
            Assert.Equal("[4, 3]", range.ToString());
            Assert.Equal("[2, 3]", frozenRange.ToString());
            // MapToBuffer translates a range between the live buffer and the frozen copy in either
            // direction.
            Assert.Equal("[4, 3]", frozenRange.MapToBuffer(buffer).ToString());
            Assert.Equal("[2, 3]", range.MapToBuffer(frozen).ToString());
            Assert.Equal(7, point.GetCurrentOffset());
            Assert.Equal(7, snapshotPoint.GetCurrentOffset());
            Assert.Equal("0123456789", frozen.GetText(0, frozen.Length));
            Assert.Equal("[3, 4]", frozen.CreateRange(3, 4).ToString());
            // Freezing an already frozen buffer returns the same instance, and a frozen buffer
            // refuses to create tracking points.
            Assert.Same(frozen, frozen.Freeze());
            Assert.Throws<NotSupportedException>(() => frozen.CreateTrackingPoint(0));
        }

        [Fact]
        public void EditorOptionsAreReadFromTheProperties()
        {
            var buffer = Create("a", out var editorBuffer);
            // EditorOptions is null until an IEditorOptions is stored in the editor buffer's
            // properties.
            Assert.Null(buffer.EditorOptions);
            var options = new TextEditorOptions();
            options.SetOptionValue(DefaultOptions.IndentSizeOptionId, 2);
            options.SetOptionValue(DefaultOptions.ConvertTabsToSpacesOptionId, false);
            editorBuffer.Properties[typeof(IEditorOptions)] = options;
            var result = buffer.EditorOptions;
            // InsertTabs is the inverse of ConvertTabsToSpaces. The tab size was never set and
            // reads back as 4.
            Assert.True(result.InsertTabs);
            Assert.Equal(2, result.IndentSize);
            Assert.Equal(4, result.TabSize);
        }

        [Fact]
        public void WrapperRelaysOutsideEditsOnly()
        {
            var buffer = Create("abcdef", out var editorBuffer);
            var wrapper = ((IBufferWrapperProvider)buffer).GenuineBuffer;
            var changes = new List<RemotableDesignerTextContentChange>();
            wrapper.Changed += (s, e) => changes.Add(e.Change);
            // A host edit is relayed as version 1, listing its old position, old length and new
            // text.
            buffer.SetText(1, 2, "XYZ");
            var change = Assert.Single(changes);
            Assert.Equal(1, change.Version);
            Assert.Equal("1 2 XYZ", string.Join(" ", change.Changes.Select(c => c.OldPosition + " " + c.OldLength + " " + c.NewText)));
            // Edits tagged with the wrapper itself are not relayed to its Changed handlers.
            using (var edit = editorBuffer.CreateEdit(EditOptions.None, null, wrapper))
            {
                edit.Replace(0, 1, "_");
                edit.Apply();
            }
            Assert.Single(changes);
            // Under a test host ApplyChanges asks for a full reload instead of editing.
            Assert.True(wrapper.ApplyChanges(new RemotableDesignerTextContentChange(2, 2, new[] { new RemotableTextChange(0, 1, "a") })));
            var sync = wrapper.BulkSync();
            // BulkSync returns the current text with version 2 in both version fields.
            Assert.Equal("_XYZdef 2 2", sync.Text + " " + sync.Version + " " + sync.ReiteratedVersion);
            Assert.Equal(2, wrapper.CurrentSnapshotVersion);
            Assert.Same(editorBuffer, wrapper.VSTextBufferTag);
            // After Dispose, the wrapper stops relaying host edits.
            wrapper.Dispose();
            buffer.SetText(0, 1, "a");
            Assert.Single(changes);
        }

        [Fact]
        public void DisposedBufferRefusesUse()
        {
            var buffer = Create("abc", out _);
            ((IDisposable)buffer).Dispose();
            // Reads and writes both throw ObjectDisposedException once the host buffer is
            // disposed.
            Assert.Throws<ObjectDisposedException>(() => buffer.Length);
            Assert.Throws<ObjectDisposedException>(() => buffer.SetText(0, 0, "x"));
        }
    }
}
