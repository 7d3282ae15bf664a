/*
 * The result of resolving a markup or runtime URI to a project item.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class ResolveProjectItemResult
    {
    }
}
