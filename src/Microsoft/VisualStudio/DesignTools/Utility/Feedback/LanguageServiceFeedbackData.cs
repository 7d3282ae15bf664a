/*
 * Accumulates feedback for one project: completion timings per completion type, parse outcomes per
 * reason, and parse exceptions grouped by stack trace. Each On method looks up or creates the
 * entry for its key and updates it in place. The class holds no lock of its own.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;

namespace Microsoft.VisualStudio.DesignTools.Utility.Feedback
{
	[DebuggerDisplay("Project:{ProjectId}, Count:{IntellisenseTotalCount}")]
	public class LanguageServiceFeedbackData
	{
		public LanguageServiceFeedbackData(Guid projectId)
		{
			ProjectId = projectId;
			CompletionTypeData = new Dictionary<string, CompletionTypeFeedbackData>();
			ParseReasonData = new Dictionary<string, ParseReasonFeedbackData>();
			ExceptionCount = new Dictionary<string, ExceptionData>();
		}

		public Guid ProjectId { get; private set; }

		public CompletionTypeLoadTime CompletionTypeFirstLoadTimeData { get; set; }

		public bool DebuggerAttached { get; private set; }

		public IDictionary<string, CompletionTypeFeedbackData> CompletionTypeData { get; private set; }

		public IDictionary<string, ParseReasonFeedbackData> ParseReasonData { get; private set; }

		public int IntellisenseTotalCount { get; private set; }

		public IDictionary<string, ExceptionData> ExceptionCount { get; private set; }

		public void OnCompletion(CompletionTypeLoadTime loadTime)
		{
			IntellisenseTotalCount++;
			// The first completion is kept apart from the per-type statistics, and the debugger
			// state at that moment decides whether any later timing is recorded. An empty first
			// type name leaves the slot empty, so the next call counts as first again.
			if (string.IsNullOrEmpty(CompletionTypeFirstLoadTimeData.CompletionType))
			{
				CompletionTypeFirstLoadTimeData = loadTime;
				DebuggerAttached = Debugger.IsAttached;
				return;
			}

			if (DebuggerAttached)
				return;

			CompletionTypeFeedbackData data;
			if (!CompletionTypeData.TryGetValue(loadTime.CompletionType, out data))
			{
				data = new CompletionTypeFeedbackData(loadTime.CompletionType);
				CompletionTypeData[loadTime.CompletionType] = data;
			}

			data.OnCompletionLoad(loadTime.TotalTime);
		}

		public void OnException(ExceptionData data, string stackTrace)
		{
			var exceptionCount = ExceptionCount;
			// A repeated stack trace keeps its first exception and adds one for each incoming
			// reason; the shared dictionary is already updated before the struct is written back.
			if (exceptionCount.TryGetValue(stackTrace, out ExceptionData storedData))
			{
				foreach (var reasonData in data.ParseReasonCount)
				{
					if (storedData.ParseReasonCount.ContainsKey(reasonData.Key))
						storedData.ParseReasonCount[reasonData.Key] += 1;
					else
						storedData.ParseReasonCount[reasonData.Key] = 1;
				}
				exceptionCount[stackTrace] = storedData;
			}
			else
			{
				exceptionCount[stackTrace] = data;
			}
		}

		public void OnParse(string reason, bool succeeded)
		{
			// Dictionary lookups throw ArgumentNullException for a null reason.
			if (!ParseReasonData.TryGetValue(reason, out ParseReasonFeedbackData data))
			{
				data = new ParseReasonFeedbackData(reason);
				ParseReasonData[reason] = data;
			}

			data.AddTotal(succeeded);
		}

		public const int DefaultParseAndProcessingTimeout = 5000;
	}
}
