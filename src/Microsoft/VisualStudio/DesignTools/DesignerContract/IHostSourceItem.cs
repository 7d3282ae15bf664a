/*
 * A source item of a host project.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostSourceItem
    {
    }
}
