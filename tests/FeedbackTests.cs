/*
 * Exercises the static LanguageServiceFeedbackTracker, which gathers per-project intellisense
 * timings, parse-reason counts and parse failures until RemoveLanguageServiceFeedbackData hands
 * them back, and which sends authoring-mode and parse-error events to VsTelemetryService.Current.
 * The tracker and the telemetry service are shared by the whole process, so each test uses a fresh
 * project Guid and reads back only that project's data or events. The remaining tests check how
 * ExceptionHelper.FormatStackTrace truncates a trace and how ArrayHelper.Compare matches arrays.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.DesignTools.Utility;
using Microsoft.VisualStudio.DesignTools.Utility.Collections;
using Microsoft.VisualStudio.DesignTools.Utility.Feedback;
using Microsoft.VisualStudio.DesignTools.Utility.Telemetry;
using Xunit;

namespace Microsoft.VisualStudio.DesignTools.Tests
{
    public class FeedbackTests
    {
        private static readonly PlatformIdentifier Platform = new PlatformIdentifier("UAP", new Version(10, 0));

        /// <summary>
        /// Keeps only events whose ProjectId data point equals the Guid's default string form, so
        /// events that other tests left in the shared service are ignored.
        /// </summary>
        private static VsTelemetryService.ReportedEvent[] EventsFor(Guid project) =>
            VsTelemetryService.Current.Events.Where(e => e.DataPoints.Cast<DataPoint>().Any(p => p.Name == "ProjectId" && (string)p.Value == project.ToString())).ToArray();

        [Fact]
        public void IntellisenseTimingsAreKeptPerTypeAfterTheFirst()
        {
            var project = Guid.NewGuid();
            LanguageServiceFeedbackTracker.StartIntellisense();
            // StartIntellisense must come first. The result carries the elapsed time and the
            // completion type that was passed in.
            var measured = LanguageServiceFeedbackTracker.StopIntellisense("First");
            Assert.Equal("First", measured.CompletionType);
            Assert.True(measured.TotalTime >= 0);
            // The first recorded measurement goes to CompletionTypeFirstLoadTimeData and is left
            // out of the per-type statistics. That is why CompletionTypeData holds only Element
            // with Count 5, while IntellisenseTotalCount is 6.
            LanguageServiceFeedbackTracker.RecordIntellisense(project, measured);
            // The -5 sample counts as 0. The minimum is 0 and the average is (10+60+70+7000+0)/5 =
            // 1428, whereas keeping -5 would give 1427.
            foreach (var time in new[] { 10, 60, 70, 7000, -5 })
            {
                LanguageServiceFeedbackTracker.RecordIntellisense(project, new CompletionTypeLoadTime { CompletionType = "Element", TotalTime = time });
            }
            var data = LanguageServiceFeedbackTracker.RemoveLanguageServiceFeedbackData(project);
            Assert.Equal(6, data.IntellisenseTotalCount);
            Assert.Equal("First", data.CompletionTypeFirstLoadTimeData.CompletionType);
            var element = Assert.Single(data.CompletionTypeData).Value;
            Assert.Equal(5, element.Count);
            Assert.Equal(0, element.MinTime);
            Assert.Equal(7000, element.MaxTime);
            Assert.Equal(1428, element.AverageTime);
            // The expected median of 75 is not one of the recorded times.
            Assert.Equal(75, element.MedianTime);
            // There are twenty-one buckets: 0 and 10 fall in the first, 60 and 70 in the second,
            // and 7000 in the last.
            Assert.Equal("[2,2," + string.Concat(Enumerable.Repeat("0,", 18)) + "1]", element.BucketsAsString);
        }

        [Fact]
        public void ParseCountsAndFailuresAreGrouped()
        {
            var project = Guid.NewGuid();
            // The bool marks success, so Open ends with two attempts and one success.
            LanguageServiceFeedbackTracker.UpdateParseReasonCount(project, "Open", true);
            LanguageServiceFeedbackTracker.UpdateParseReasonCount(project, "Open", false);
            LanguageServiceFeedbackTracker.UpdateParseReasonCount(project, "Edit", false);
            var failure = new InvalidOperationException();
            // Failures are grouped by the trace string, and the first exception stored under a key
            // is kept. The later ArgumentException under "trace" therefore only raises that
            // group's Open count to 2.
            LanguageServiceFeedbackTracker.RecordParseFailure(project, failure, "Open", "trace");
            LanguageServiceFeedbackTracker.RecordParseFailure(project, new ArgumentException(), "Open", "trace");
            LanguageServiceFeedbackTracker.RecordParseFailure(project, failure, "Edit", "trace");
            // Without a trace argument, the failure is filed under the empty-string key.
            LanguageServiceFeedbackTracker.RecordParseFailure(project, new FormatException(), "Edit");
            var data = LanguageServiceFeedbackTracker.RemoveLanguageServiceFeedbackData(project);
            Assert.Equal((2, 1), (data.ParseReasonData["Open"].TotalCount, data.ParseReasonData["Open"].SuccessCount));
            Assert.Equal((1, 0), (data.ParseReasonData["Edit"].TotalCount, data.ParseReasonData["Edit"].SuccessCount));
            Assert.Equal(2, data.ExceptionCount.Count);
            Assert.Same(failure, data.ExceptionCount["trace"].Exception);
            Assert.Equal(2, data.ExceptionCount["trace"].ParseReasonCount["Open"]);
            Assert.Equal(1, data.ExceptionCount["trace"].ParseReasonCount["Edit"]);
            Assert.IsType<FormatException>(data.ExceptionCount[string.Empty].Exception);
            // Removal hands the data over once, and a second call for the same project yields
            // null.
            Assert.Null(LanguageServiceFeedbackTracker.RemoveLanguageServiceFeedbackData(project));
        }

        [Fact]
        public void FormatStackTraceCutsTheTrace()
        {
            try
            {
                throw new InvalidOperationException();
            }
            catch (InvalidOperationException thrown)
            {
                // FormatStackTrace keeps at most the given number of characters. It returns the
                // whole trace when the limit is longer than the trace.
                Assert.Equal(thrown.StackTrace.Substring(0, 10), ExceptionHelper.FormatStackTrace(thrown, 10));
                Assert.Equal(thrown.StackTrace, ExceptionHelper.FormatStackTrace(thrown, 100000));
            }
        }

        [Fact]
        public void AuthoringModeIsReportedOncePerProject()
        {
            var project = Guid.NewGuid();
            LanguageServiceFeedbackTracker.ReportAuthoringModeForProject(project, Platform, "CSharp", AuthoringMode.Design);
            // Only the first report for a project is sent, so the Code call is dropped and the
            // event carries Design.
            LanguageServiceFeedbackTracker.ReportAuthoringModeForProject(project, Platform, "CSharp", AuthoringMode.Code);
            var reported = Assert.Single(EventsFor(project));
            Assert.Equal(TelemetryArea.LanguageService, reported.Area);
            Assert.Equal("AuthoringModeForProject", reported.EventName);
            // Data points appear in this fixed order, and the platform version is written as
            // major.minor.
            Assert.Equal("AuthoringMode=Design, ProjectId=" + project + ", ProjectLanguage=CSharp, PlatformIdentifier=UAP, PlatformVersion=10.0", string.Join(", ", reported.DataPoints));
        }

        [Fact]
        public void ParseErrorIsReportedOncePerFile()
        {
            var project = Guid.NewGuid();
            var path = "/src/" + project + "/Main.xaml";
            // Only the third call produces the event. The empty error list and the empty path are
            // not reported, and the upper-cased path still matches the file already reported, so
            // the path comparison ignores case.
            LanguageServiceFeedbackTracker.ReportParseError(project, "VB", Platform, new string[0], path);
            LanguageServiceFeedbackTracker.ReportParseError(project, "VB", Platform, new[] { "A" }, string.Empty);
            LanguageServiceFeedbackTracker.ReportParseError(project, "VB", Platform, new[] { "A", "B" }, path);
            LanguageServiceFeedbackTracker.ReportParseError(project, "VB", Platform, new[] { "C" }, path.ToUpperInvariant());
            var reported = Assert.Single(EventsFor(project));
            Assert.Equal(TelemetryArea.XamlWindow, reported.Area);
            Assert.Equal("LanguageServiceParseError", reported.EventName);
            // Error codes are joined with semicolons into the first data point.
            Assert.Equal("A;B", ((DataPoint)reported.DataPoints[0]).Value);
        }

        [Fact]
        public void ArrayCompare()
        {
            Assert.True(ArrayHelper.Compare(new[] { "a", "b" }, new[] { "a", "b" }));
            Assert.False(ArrayHelper.Compare(new[] { "a", "b" }, new[] { "a", "c" }));
            Assert.False(ArrayHelper.Compare(new[] { "a" }, new[] { "a", "b" }));
            // A null array equals an empty one but not a non-empty one. Otherwise the lengths and
            // all items must match.
            Assert.True(ArrayHelper.Compare(null, new string[0]));
            Assert.False(ArrayHelper.Compare(null, new[] { "a" }));
        }
    }
}
