/*
 * The designer area a telemetry event comes from.
 */
namespace Microsoft.VisualStudio.DesignTools.Utility.Telemetry
{
    public enum TelemetryArea
    {
        LanguageService,

        XamlWindow,
    }
}
