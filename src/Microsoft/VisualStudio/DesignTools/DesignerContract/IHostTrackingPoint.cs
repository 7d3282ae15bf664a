/*
 * A position in a text buffer that moves with later edits.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostTrackingPoint
    {
        int GetCurrentOffset();
    }
}
