/*
 * Counts a project's XAML file states and formatting failures for telemetry.
 */
namespace Microsoft.VisualStudio.DesignTools.Utility.Telemetry
{
    public interface IProjectTelemetry
    {
    }
}
