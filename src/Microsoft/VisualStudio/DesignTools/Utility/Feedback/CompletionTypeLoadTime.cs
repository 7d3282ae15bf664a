/*
 * Carries one completion's type name and elapsed milliseconds from StopIntellisense into
 * RecordIntellisense.
 */
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.Utility.Feedback
{
	[DebuggerDisplay("Type:{CompletionType}, ParseState:{ParseState}, TotalTime:{TotalTime}, ParseTime:{ParseTime}")]
	public struct CompletionTypeLoadTime
	{
		public string CompletionType { get; set; }
		public int TotalTime { get; set; }
	}
}
