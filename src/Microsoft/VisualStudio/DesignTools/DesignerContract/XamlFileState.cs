/*
 * The initial state of a XAML file, for telemetry.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public enum XamlFileState
    {
    }
}
