/*
 * An extension SDK referenced by a host project.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostSdkReference
    {
    }
}
