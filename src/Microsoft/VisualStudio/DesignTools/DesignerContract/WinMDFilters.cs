/*
 * Which Windows metadata references a query looks for.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public enum WinMDFilters
    {
    }
}
