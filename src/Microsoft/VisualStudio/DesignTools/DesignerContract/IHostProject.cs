/*
 * A project of the host, as the designer sees it; HostProject is its base implementation.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostProject
    {
    }
}
