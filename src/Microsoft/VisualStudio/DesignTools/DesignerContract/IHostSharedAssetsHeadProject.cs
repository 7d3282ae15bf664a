/*
 * A head project that consumes a shared-assets project.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostSharedAssetsHeadProject
    {
    }
}
