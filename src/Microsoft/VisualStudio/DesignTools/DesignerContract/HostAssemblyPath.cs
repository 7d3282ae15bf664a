/*
 * An assembly path resolved by the host project.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostAssemblyPath
    {
    }
}
