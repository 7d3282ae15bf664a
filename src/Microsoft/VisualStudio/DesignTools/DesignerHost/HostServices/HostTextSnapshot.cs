/*
 * Adapts one editor snapshot to the designer's snapshot interfaces. Length, line count, version
 * and text requests pass straight through to that snapshot. Line lookups convert between offsets
 * and zero-based line numbers. Tracking points are built on the snapshot's underlying text buffer
 * rather than on the snapshot itself.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using Microsoft.VisualStudio.DesignTools.DesignerContract;
	using Microsoft.VisualStudio.DesignTools.Utility;
	using Microsoft.VisualStudio.Text;

	[DebuggerDisplay ("{DebuggerDisplay(),nq}")]
	class HostTextSnapshot : IHostTextSnapshot, IMarkupTextSnapshot
	{
		public HostTextSnapshot (IHostTextBuffer textBuffer, ITextSnapshot snapshot)
		{
			this.TextBuffer = textBuffer;
			this.Snapshot = snapshot;
		}

		public IHostTextBuffer TextBuffer { get; private set; }
		public ITextSnapshot Snapshot { get; private set; }

		public int Length {
			get { return this.Snapshot.Length; }
		}

		public int LineCount {
			get { return this.Snapshot.LineCount; }
		}

		public int Version {
			get { return this.Snapshot.Version.VersionNumber; }
		}

		public string GetText (int offset, int length)
		{
			return this.Snapshot.GetText (offset, length);
		}

		/// <summary>
		/// Returns the zero-based number of the line that contains the offset, or -1 if the editor
		/// returns no line.
		/// </summary>
		public int GetLineFromPosition (int offset)
		{
			ITextSnapshotLine line = this.Snapshot.GetLineFromPosition (offset);
			if (line == null)
				return -1;

			return line.LineNumber;
			
		}

		public int GetLineStartFromLine (int line)
		{
#pragma warning disable RECS0017 // Possible compare of value type with 'null'
            if (this.Snapshot.LineCount == line) {
				return this.Snapshot.Length;
			}

            ITextSnapshotLine snapshotLine = this.Snapshot.GetLineFromLineNumber(line);
#pragma warning restore RECS0017 // Possible compare of value type with 'null'
            if (snapshotLine == null){
				return 1;
			}

			return snapshotLine.Start.Position;
		}

		/// <summary>
		/// Passes the snapshot's TextBuffer, not the snapshot, along with the offset into this
		/// version.
		/// </summary>
		public IHostTrackingPoint CreateTrackingPoint (int offset)
		{
			return new HostTextBuffer.HostTrackingPoint (this.Snapshot.TextBuffer, offset);
		}

		/// <summary>
		/// Takes at most the first 50 characters and cuts them at the first tab, space, CR or LF
		/// found after index 0, then appends the length and version. For example, "&lt;Grid x:Name"
		/// becomes "&lt;Grid, len=.., ver=..".
		/// </summary>
		private string DebuggerDisplay ()
		{
			string text = GetText (0, Math.Min (50, Length));
			int textIndex = text.IndexOfAny ("\t\x20\r\n".ToCharArray ());

			if (textIndex > 0) {
				text = text.Substring (0, textIndex);
			}

			text += string.Format (CultureInfo.InvariantCulture, ", len={0}, ver={1}", Length, Version);
			return text;
		}
	}
}
