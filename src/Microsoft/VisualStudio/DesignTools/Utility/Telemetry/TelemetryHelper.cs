/*
 * Turns common designer values into telemetry data points.
 */
namespace Microsoft.VisualStudio.DesignTools.Utility.Telemetry
{
    public static class TelemetryHelper
    {
        /// <summary>
        /// The platform's identifier and version; both are null when no platform is given.
        /// </summary>
        public static DataPointCollection GetPlatformFields(PlatformIdentifier platformIdentifier)
        {
            return new DataPointCollection
            {
                new DataPoint("PlatformIdentifier", platformIdentifier?.Identifier),
                new DataPoint("PlatformVersion", platformIdentifier?.Version?.ToString()),
            };
        }
    }
}
