/*
 * The undo manager of a host text buffer.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostUndoManager
    {
    }
}
