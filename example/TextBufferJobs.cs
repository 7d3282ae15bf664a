// Example blocks for the host text buffer, over the editor stand-in buffer that the IDE would hand in.
using System;
using System.Linq;
using Microsoft.VisualStudio.DesignTools.DesignerContract;
using Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace Microsoft.VisualStudio.DesignTools.Example
{
    internal static partial class Program
    {
        /// <summary>
        /// Wraps an editor buffer in a host text buffer and runs reads, edits, change notification,
        /// suspension and tracking against it. It then freezes a copy, reads editor options from
        /// the buffer's property bag, and relays changes through the genuine buffer wrapper to a
        /// remote side.
        /// </summary>
        private static void TextBufferJobs()
        {
            // The text mixes "\r\n" and "\n" line ends: "<Grid>" is at 0–5, the second line starts
            // at 8, the third at 20, and the length is 27.
            var editorBuffer = new TextBuffer("<Grid>\r\n  <Button/>\n</Grid>");
            var buffer = HostTextBufferFactory.CreateHostTextBuffer(editorBuffer);

            Console.WriteLine("Text buffer: read");
            Show("Length", buffer.Length);
            // Starting at 8 and taking 10 characters gives the two-space indent and "<Button/",
            // stopping before the '>'.
            Show("GetText(8, 10)", buffer.GetText(8, 10));
            Show("LineCount", buffer.CurrentSnapshot.LineCount);
            // Position 12 is the 'u' of Button, 4 characters after the second line's start at 8.
            Show("snapshot GetLineFromPosition(12)", buffer.CurrentSnapshot.GetLineFromPosition(12));
            Show("snapshot GetLineStartFromLine(2)", buffer.CurrentSnapshot.GetLineStartFromLine(2));
            Show("GetLocation(12) line/column", buffer.GetLocation(12));
            // 999 lies far past the length of 27, giving the out-of-range result.
            Show("GetLocation(999), past the end", buffer.GetLocation(999));
            Show("GetLineStartFromPosition(12)", buffer.GetLineStartFromPosition(12));
            Show("GetPositionFromLine(2) / (9)", buffer.GetPositionFromLine(2) + " / " + buffer.GetPositionFromLine(9));

            Console.WriteLine("Text buffer: change notification and edit");
            // The handler is attached before any edit, so every later SetText and batch edit in
            // this method prints its changed ranges.
            buffer.TextChanged += (sender, e) => Show("TextChanged range", string.Join(" ", e.ChangedRanges));
            // Replaces the 4 characters of "Grid" at 1, so the first 8 characters become
            // "<Border>".
            buffer.SetText(1, 4, "Border");
            Show("after SetText(1, 4, \"Border\")", buffer.GetText(0, 8));
            // Both replacements keep a length of one, so position 7 is the same '>' whether it is
            // counted before or after the first edit; the result is "[Border]".
            buffer.SetBatchText(new[] { new HostSetTextInfo(0, 1, "["), new HostSetTextInfo(7, 1, "]") }, false);
            Show("after SetBatchText (not normalized)", buffer.GetText(0, 8));
            // The first replacement grows the text by one. Position 8 therefore names a different
            // character depending on whether positions refer to the text before the batch or after
            // the first replacement, which the normalize flag decides.
            buffer.SetBatchText(new[] { new HostSetTextInfo(0, 1, "<<"), new HostSetTextInfo(8, 1, ">>") }, true);
            Show("after SetBatchText (normalized)", buffer.GetText(0, 10));
            Show("IsReadOnly", buffer.IsReadOnly);
            var document = new TextDocument();
            // The document is placed under the ITextDocument key of the editor buffer's property
            // bag, where the dirty reads below look for it.
            editorBuffer.Properties[typeof(ITextDocument)] = document;
            Show("IsDirty before MarkDirty", buffer.IsDirty);
            buffer.MarkDirty();
            Show("IsDirty after MarkDirty", buffer.IsDirty);
            // The change is made while notifications are suspended, and the text is read inside
            // and again after disposal, to compare what the buffer shows in each state.
            using (buffer.SuspendChanges(false))
            {
                buffer.SetText(0, 0, " ");
                Show("suspended: text the buffer shows", buffer.GetText(0, 5));
            }
            Show("resumed: text the buffer shows", buffer.GetText(0, 5));

            Console.WriteLine("Text buffer: tracking");
            var range = buffer.CreateRange(2, 6);
            var frozenRange = buffer.FreezeRange(range);
            var point = buffer.CreateTrackingPoint(10);
            using (var tracker = buffer.RecordChanges(null))
            {
                // Inserts 8 characters at 0, ahead of both the range and the tracking point at 10,
                // while the tracker is recording.
                buffer.SetText(0, 0, "<!-- -->");
                Show("tracker HasChanged / ContainsRangeDeletions", tracker.HasChanged + " / " + tracker.ContainsRangeDeletions);
                Show("tracker CreateChangeRange", tracker.CreateChangeRange());
                Show("tracker GetOffsetInOriginalReference(1, 2)", tracker.GetOffsetInOriginalReference(1, 2));
                Show("tracker IsChangedFromOriginalReference(1, 0) / (2, 3)", tracker.IsChangedFromOriginalReference(1, 0) + " / " + tracker.IsChangedFromOriginalReference(2, 3));
            }
            // The live range and the frozen one are printed after the same insert, so any shift by
            // 8 appears in one and not the other.
            Show("tracking range, frozen range", range + ", " + frozenRange);
            Show("frozen range mapped to buffer", frozenRange.MapToBuffer(buffer));
            Show("tracking point 10 moved to", point.GetCurrentOffset());

            Console.WriteLine("Text buffer: frozen copy and editor options");
            // The frozen copy is taken before the whole text is replaced with "<Page/>", so it
            // still holds the earlier text.
            var frozen = buffer.Freeze();
            buffer.SetText(0, buffer.Length, "<Page/>");
            Show("live text / frozen text", buffer.GetText(0, buffer.Length) + " / " + frozen.GetText(0, 12));
            // No IEditorOptions is in the property bag yet, so this shows the result without
            // options.
            Show("EditorOptions with none set", buffer.EditorOptions);
            var options = new TextEditorOptions();
            // Tab size 8 with tabs kept as tabs; no indent size is set, so IndentSize shows what
            // the buffer derives from these.
            options.SetOptionValue(DefaultOptions.TabSizeOptionId, 8);
            options.SetOptionValue(DefaultOptions.ConvertTabsToSpacesOptionId, false);
            editorBuffer.Properties[typeof(IEditorOptions)] = options;
            var xamlOptions = buffer.EditorOptions;
            Show("EditorOptions InsertTabs/IndentSize/TabSize", xamlOptions.InsertTabs + "/" + xamlOptions.IndentSize + "/" + xamlOptions.TabSize);

            Console.WriteLine("Text buffer: relay to a remote side");
            // The cast to IBufferWrapperProvider reaches the wrapper that relays changes to a
            // remote side.
            var wrapper = ((IBufferWrapperProvider)buffer).GenuineBuffer;
            wrapper.Changed += (sender, e) => Show("remote Changed", "version " + e.Change.Version + ", " +
                string.Join(" ", e.Change.Changes.Select(c => c.OldPosition + "+" + c.OldLength + "=>" + c.NewText)));
            // The text is "<Page/>" here, so replacing 4 characters at 1 gives "<Grid/>", which
            // the remote handler prints as a change.
            buffer.SetText(1, 4, "Grid");
            // The insert at 5 lands before "/>", giving `<Grid x:Name="a"/>`.
            Show("ApplyChanges changed the buffer", wrapper.ApplyChanges(new RemotableDesignerTextContentChange(0, 0, new[] { new RemotableTextChange(5, 0, " x:Name=\"a\"") })));
            var sync = wrapper.BulkSync();
            Show("BulkSync", sync.Text + " v" + sync.Version + " (" + sync.ReiteratedVersion + ")");
            // The buffer is edited after the wrapper is disposed, and its snapshot version is read
            // to show whether the wrapper still follows the buffer.
            wrapper.Dispose();
            buffer.SetText(0, 0, " ");
            Show("after Dispose, CurrentSnapshotVersion", wrapper.CurrentSnapshotVersion);
        }
    }
}
