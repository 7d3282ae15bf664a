/*
 * The data of a host source item.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostSourceItemData
    {
    }
}
