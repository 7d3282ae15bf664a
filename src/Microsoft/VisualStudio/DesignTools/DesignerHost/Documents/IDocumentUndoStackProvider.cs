/*
 * Marks the provider of a document's undo stack.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerHost.Documents
{
    public interface IDocumentUndoStackProvider
    {
    }
}
