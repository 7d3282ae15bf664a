/*
 * The state of a surface process.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public enum ProcessStatus
    {
    }
}
