/*
 * Counts parse attempts for one reason. Each AddTotal call raises TotalCount and only successful
 * ones also raise SuccessCount, so SuccessCount never exceeds TotalCount.
 */
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.Utility.Feedback
{
	[DebuggerDisplay("ParseReason:{ParseReason}, TotalCount:{TotalCount}, SuccessCount:{SuccessCount}")]
	public class ParseReasonFeedbackData
	{
		public ParseReasonFeedbackData(string parseReason)
		{
			ParseReason = parseReason;
		}

		public string ParseReason { get; private set; }

		public int TotalCount { get; private set; }

		public int SuccessCount { get; private set; }

		public void AddTotal(bool succeeded)
		{
			TotalCount++;
			if (succeeded)
				SuccessCount++;
		}
	}
}
