/*
 * Identity and settings of a host project.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostProjectInfo
    {
    }
}
