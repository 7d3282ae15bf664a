/*
 * Pairs an exception with a tally per parse reason that starts at one for the given reason; copies
 * of the struct share the same tally dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.Utility.Feedback
{
	[DebuggerDisplay("Type:{ExceptionType}, ParseState:{ParseState}")]
	public struct ExceptionData
	{
		public ExceptionData(Exception ex, string parseReason)
		{
			Exception = ex;
			ParseReasonCount = new Dictionary<string, int> {
				{parseReason, 1},
			};
		}

		public Exception Exception { get; private set; }

		public IDictionary<string, int> ParseReasonCount { get; private set; }
	}
}
