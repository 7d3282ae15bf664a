/*
 * Stand-in for the IDE's telemetry channel, which can't be had here: it keeps each reported event
 * (area, event name, data points) in memory, where the example and the tests read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.VisualStudio.DesignTools.Utility.Telemetry
{
    public sealed class VsTelemetryService
    {
        private readonly List<ReportedEvent> events = new List<ReportedEvent>();

        public static VsTelemetryService Current { get; } = new VsTelemetryService();

        public IReadOnlyList<ReportedEvent> Events
        {
            get { lock (this.events) { return this.events.ToArray(); } }
        }

        public void ReportEvent(Enum area, string eventName, IEnumerable<object> dataPoints)
        {
            lock (this.events)
            {
                this.events.Add(new ReportedEvent(area, eventName, dataPoints.ToArray()));
            }
        }

        public sealed class ReportedEvent
        {
            internal ReportedEvent(Enum area, string eventName, IReadOnlyList<object> dataPoints)
            {
                Area = area;
                EventName = eventName;
                DataPoints = dataPoints;
            }

            public Enum Area { get; }

            public string EventName { get; }

            public IReadOnlyList<object> DataPoints { get; }

            public override string ToString() => Area + "/" + EventName + ": " + string.Join(", ", DataPoints);
        }
    }
}
