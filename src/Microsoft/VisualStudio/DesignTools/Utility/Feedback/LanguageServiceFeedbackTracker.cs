/*
 * Static registry that maps each project id to its LanguageServiceFeedbackData and feeds it
 * completion timings, parse outcomes and parse failures. A completion is timed by
 * StartIntellisense and then StopIntellisense, whose result is passed to RecordIntellisense; one
 * stopwatch serves every project. Dictionary access goes through syncLock, and
 * RemoveLanguageServiceFeedbackData hands a project's data out and forgets it. The two Report
 * methods send a telemetry event at most once per project id or per file path for the life of the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.VisualStudio.DesignTools.Utility.Telemetry;

#pragma warning disable RS0010 // Avoid using cref tags with a prefix

namespace Microsoft.VisualStudio.DesignTools.Utility.Feedback
{
	/// <summary>
	/// Tracking class that record the language service duration, count
	/// of parsing and many other metrics.
	/// </summary>
	public static class LanguageServiceFeedbackTracker
	{
		/// <summary>
		/// Remove the state associated with a project.
		/// </summary>
		/// <param name="projectId">Id of project to be removed.</param>
		/// <returns><see cref="LanguageServiceFeedbackData"/> object.</returns>
		public static LanguageServiceFeedbackData RemoveLanguageServiceFeedbackData(Guid projectId)
		{
			lock (syncLock)
			{
				LanguageServiceFeedbackData feedbackData = null;
				// Lookup and removal happen under one lock. A later call for the same id registers
				// a fresh, empty data object, and an unknown id returns null.
				if (projectFeedbackData.TryGetValue(projectId, out feedbackData))
				{
					projectFeedbackData.Remove(projectId);
					return feedbackData;
				}

				return null;
			}
		}

		/// <summary>
		/// Ensure the project Id exists in the dictionary, generally this method will
		/// be called in beginning of intellisense or begin of parsing.
		/// </summary>
		/// <param name="projectId">Project Id.</param>
		/// <returns><see cref="LanguageServiceFeedbackData"/>.</returns>
		private static LanguageServiceFeedbackData EnsureProjectRegisteredAndGetData(Guid projectId)
		{
			// The monitor lock is reentrant, so UpdateParseReasonCount and RecordParseFailure can
			// call this while they already hold syncLock.
			lock (syncLock)
			{
				LanguageServiceFeedbackData data = null;
				if (!projectFeedbackData.TryGetValue(projectId, out data))
				{
					data = new LanguageServiceFeedbackData(projectId);
					projectFeedbackData[projectId] = data;
				}

				return data;
			}
		}

		/// <summary>
		/// Call this method whenever Intellisense is started.
		/// </summary>
		public static void StartIntellisense()
		{
			lock (syncLock)
			{
				// Restart zeroes and starts the shared stopwatch, so when completions overlap the
				// time runs from the most recent start.
				intellisenseStopwatch.Restart();
			}
		}

		/// <summary>
		/// Call this method whenever Intellisense is about to end.
		/// </summary>
		/// <param name="typeName">Completion Type name.</param>
		/// <returns>Returns the <see cref="CompletionTypeLoadTime"/>.</returns>
		public static CompletionTypeLoadTime StopIntellisense(string typeName)
		{
			lock (syncLock)
			{
				// A stopped stopwatch keeps its elapsed time, so a call with no start before it
				// returns the previous measurement again.
				intellisenseStopwatch.Stop();
				var loadTime = new CompletionTypeLoadTime
				{
					CompletionType = typeName,
					TotalTime = (int)intellisenseStopwatch.ElapsedMilliseconds,
				};
				return loadTime;
			}
		}

		/// <summary>
		/// Record that a new Intellisense event occurred.
		/// </summary>
		/// <param name="projectId">Project Id.</param>
		/// <param name="loadTime">Intellisense load time.</param>
		public static void RecordIntellisense(Guid projectId, CompletionTypeLoadTime loadTime)
		{
			// Registers the project on first use; the load time is then filed under its completion
			// type.
			lock (syncLock)
			{
				var data = EnsureProjectRegisteredAndGetData(projectId);
				data.OnCompletion(loadTime);
			}
		}

		/// <summary>
		/// Update the number of parses performed for a reason and whether they succeeded.
		/// </summary>
		/// <param name="projectId">Project Id.</param>
		/// <param name="reason">The reason why the Language Service is performing a Parse.</param>
		/// <param name="succeeded">Whether the parse was succeeded or not.</param>
		public static void UpdateParseReasonCount(Guid projectId, string reason, bool succeeded)
		{
			lock (syncLock)
			{
				var data = EnsureProjectRegisteredAndGetData(projectId);
				data.OnParse(reason, succeeded);
			}
		}

		/// <summary>
		/// Report in which mode a Xamarin.Forms[XAML] file was open.
		/// </summary>
		/// <param name="projectId">Project ID.</param>
		/// <param name="platformIdentifier">The platform identifier.</param>
		/// <param name="projectLanguage">The language the project is compiled with.</param>
		/// <param name="mode">The <see cref="AuthoringMode"/> in which a Xamarin.Forms[XAML] file was opened.</param>
		public static void ReportAuthoringModeForProject(Guid projectId, PlatformIdentifier platformIdentifier, string projectLanguage, AuthoringMode mode)
		{
			// The id is added only after ReportEvent returns, so if reporting throws the project
			// can be reported again.
			if (authoringModeProjectList.Contains(projectId))
				return;

			DataPointCollection points = new DataPointCollection
				{
					new DataPoint("AuthoringMode", Enum.GetName(typeof(AuthoringMode), mode)),
					new DataPoint("ProjectId", projectId.ToString()),
					new DataPoint("ProjectLanguage", projectLanguage),
				};

			points.AddRange(TelemetryHelper.GetPlatformFields(platformIdentifier));
			VsTelemetryService.Current.ReportEvent(TelemetryArea.LanguageService,
				"AuthoringModeForProject",
				points);
			authoringModeProjectList.Add(projectId);
		}

		/// <summary>
		/// Records that a parse failure occurred.
		/// </summary>
		/// <param name="projectId">Project ID.</param>
		/// <param name="ex">The exception.</param>
		/// <param name="parseReason">Why a parse attempted to happen.</param>
		/// <param name="stackTrace">(Optional)The stack trace.</param>
		public static void RecordParseFailure(Guid projectId, Exception ex, string parseReason, string stackTrace = null)
		{
			lock (syncLock)
			{
				// When no trace is supplied, one is formatted from the exception; this string is
				// the key that groups repeated failures.
				if (string.IsNullOrEmpty(stackTrace))
					stackTrace = ExceptionHelper.FormatStackTrace(ex, 1024);

				var data = EnsureProjectRegisteredAndGetData(projectId);
				// Each call builds a new ExceptionData whose tally for parseReason starts at one,
				// and OnException merges it into any entry for the same trace.
				data.OnException(new ExceptionData(ex, parseReason), stackTrace);
			}
		}

		/// <summary>
		/// Reports the parse error detail information to telemetry service.
		/// </summary>
		/// <param name="projectId">Related project ID.</param>
		/// <param name="projectLanguage">The project language.</param>
		/// <param name="platformIdentifier">Platform identifier.</param>
		/// <param name="errorNames">The error names.</param>
		/// <param name="filePath">File path.</param>
		public static void ReportParseError(
			Guid projectId,
			string projectLanguage,
			PlatformIdentifier platformIdentifier,
			IList<string> errorNames,
			string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
				return;

			// A null errorNames throws here; an empty list or a missing path sends nothing and
			// marks nothing.
			if (errorNames.Count == 0)
				return;

			if (errorReportFileList.Contains(filePath))
				return;

			// Example: errors A and B are sent as A;B.
			var errorName = String.Join(";", errorNames);
			DataPointCollection points = new DataPointCollection
				{
					new DataPoint("ErrorName", errorName),
					new DataPoint("ProjectId", projectId.ToString()),
					new DataPoint("ProjectLanguage", projectLanguage),
				};

			points.AddRange(TelemetryHelper.GetPlatformFields(platformIdentifier));
			VsTelemetryService.Current.ReportEvent(TelemetryArea.XamlWindow,
				"LanguageServiceParseError",
				points);
			errorReportFileList.Add(filePath);
		}

		private static HashSet<Guid> authoringModeProjectList = new HashSet<Guid>();
		/// <summary>
		/// Ordinal ignore-case comparison, so two spellings of a path that differ only in letter
		/// case count as the same file.
		/// </summary>
		private static HashSet<string> errorReportFileList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Read and written only under syncLock in this class.
		/// </summary>
		private static IDictionary<Guid, LanguageServiceFeedbackData> projectFeedbackData = new Dictionary<Guid, LanguageServiceFeedbackData>();
		private static Stopwatch intellisenseStopwatch = new Stopwatch();
		private static object syncLock = new object();
	}
}
