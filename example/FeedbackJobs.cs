// Example blocks for the language service feedback tracker and its telemetry, and ArrayHelper.
using System;
using System.Linq;
using System.Threading;
using Microsoft.VisualStudio.DesignTools.Utility;
using Microsoft.VisualStudio.DesignTools.Utility.Collections;
using Microsoft.VisualStudio.DesignTools.Utility.Feedback;
using Microsoft.VisualStudio.DesignTools.Utility.Telemetry;

namespace Microsoft.VisualStudio.DesignTools.Example
{
    internal static partial class Program
    {
        /// <summary>
        /// Feeds the language service feedback tracker timings, parse counts and failures for one
        /// project Guid, then removes and prints the collected data. It then sends telemetry
        /// reports and prints the recorded events, and ends with a few ArrayHelper comparisons.
        /// </summary>
        private static void FeedbackJobs()
        {
            var project = Guid.NewGuid();
            var platform = new PlatformIdentifier("Xamarin.Forms", new Version(5, 0));

            Console.WriteLine("Feedback: intellisense timing");
            // StartIntellisense takes no project, so the start point is kept by the tracker itself
            // until StopIntellisense reads it. The sleep makes the measured time at least about 20
            // ms.
            LanguageServiceFeedbackTracker.StartIntellisense();
            Thread.Sleep(20);
            var measured = LanguageServiceFeedbackTracker.StopIntellisense("Element");
            Show("StopIntellisense", measured.CompletionType + " " + measured.TotalTime + " ms");
            LanguageServiceFeedbackTracker.RecordIntellisense(project, measured);
            // With the measured sample, Element has four times (the measured one, 30, 120 and 260)
            // and Attribute two (5 and 45). This gives each type's min, max, median, average and
            // buckets known inputs; Attribute's mean, for example, is (5 + 45) / 2 = 25.
            foreach (var (type, time) in new[] { ("Element", 30), ("Element", 120), ("Element", 260), ("Attribute", 5), ("Attribute", 45) })
            {
                LanguageServiceFeedbackTracker.RecordIntellisense(project, new CompletionTypeLoadTime { CompletionType = type, TotalTime = time });
            }

            Console.WriteLine("Feedback: parse counts and failures");
            // Open gets one success and one failure and Edit a single success, so the printed
            // counts can be checked against 1 of 2 and 1 of 1.
            LanguageServiceFeedbackTracker.UpdateParseReasonCount(project, "Open", true);
            LanguageServiceFeedbackTracker.UpdateParseReasonCount(project, "Open", false);
            LanguageServiceFeedbackTracker.UpdateParseReasonCount(project, "Edit", true);
            var failure = new InvalidOperationException("bad markup");
            // The same exception object and trace text are recorded for two parse reasons, so the
            // failure listing shows how one trace accumulates counts per reason.
            LanguageServiceFeedbackTracker.RecordParseFailure(project, failure, "Open", "at Parser.Parse()");
            LanguageServiceFeedbackTracker.RecordParseFailure(project, failure, "Edit", "at Parser.Parse()");
            try
            {
                throw new FormatException("bad number");
            }
            catch (FormatException thrown)
            {
                // This call passes no trace text; the exception was thrown and caught, so it
                // carries a stack trace of its own.
                LanguageServiceFeedbackTracker.RecordParseFailure(project, thrown, "Edit");
            }

            Console.WriteLine("Feedback: collected data");
            // Removing returns the project's data and takes it out of the tracker; the second
            // removal below tests that it is gone.
            var data = LanguageServiceFeedbackTracker.RemoveLanguageServiceFeedbackData(project);
            Show("intellisense total, first completion", data.IntellisenseTotalCount + ", " + data.CompletionTypeFirstLoadTimeData.CompletionType);
            foreach (var type in data.CompletionTypeData.Values)
            {
                Show(type.CompletionType, "count " + type.Count + ", min " + type.MinTime + ", max " + type.MaxTime + ", median " + type.MedianTime + ", average " + type.AverageTime + ", buckets " + type.BucketsAsString);
            }
            foreach (var reason in data.ParseReasonData.Values)
            {
                Show("parse " + reason.ParseReason, reason.SuccessCount + " of " + reason.TotalCount + " succeeded");
            }
            foreach (var entry in data.ExceptionCount)
            {
                // Only the first line of each key is shown. Split on '\n' cuts the rest, and Trim
                // drops a trailing '\r' and spaces.
                Show("failure " + entry.Value.Exception.GetType().Name, string.Join(", ", entry.Value.ParseReasonCount.Select(p => p.Key + "=" + p.Value)) + " (trace: " + entry.Key.Split('\n')[0].Trim() + ")");
            }
            // The first half repeats the removal of the same project; the second asks for a Guid
            // that was never recorded.
            Show("removed again / unknown id", (LanguageServiceFeedbackTracker.RemoveLanguageServiceFeedbackData(project) == null) + " / " + (LanguageServiceFeedbackTracker.RemoveLanguageServiceFeedbackData(Guid.NewGuid()) == null));

            Console.WriteLine("Feedback: telemetry reports");
            // Design and then Code are reported for the same project, so the events show how a
            // second mode report is treated.
            LanguageServiceFeedbackTracker.ReportAuthoringModeForProject(project, platform, "CSharp", AuthoringMode.Design);
            LanguageServiceFeedbackTracker.ReportAuthoringModeForProject(project, platform, "CSharp", AuthoringMode.Code);
            // The second path differs from the first only in letter case, the third comes with no
            // errors, and the fourth is an empty path. The events show how each case is reported.
            LanguageServiceFeedbackTracker.ReportParseError(project, "CSharp", platform, new[] { "MissingTag", "BadAttribute" }, @"C:\App\MainPage.xaml");
            LanguageServiceFeedbackTracker.ReportParseError(project, "CSharp", platform, new[] { "MissingTag" }, @"c:\app\mainpage.XAML");
            LanguageServiceFeedbackTracker.ReportParseError(project, "CSharp", platform, new string[0], @"C:\App\Other.xaml");
            LanguageServiceFeedbackTracker.ReportParseError(project, "CSharp", platform, new[] { "MissingTag" }, string.Empty);
            foreach (var reported in VsTelemetryService.Current.Events)
            {
                Show("event", reported);
            }

            Console.WriteLine("Array compare");
            Show("[1,2] vs [1,2]", ArrayHelper.Compare(new[] { 1, 2 }, new[] { 1, 2 }));
            Show("[1,2] vs [1,3]", ArrayHelper.Compare(new[] { 1, 2 }, new[] { 1, 3 }));
            // The explicit <int> is needed because a null literal gives no element type to infer.
            Show("null vs []", ArrayHelper.Compare<int>(null, new int[0]));
            Show("[] vs [1]", ArrayHelper.Compare(new int[0], new[] { 1 }));
        }
    }
}
