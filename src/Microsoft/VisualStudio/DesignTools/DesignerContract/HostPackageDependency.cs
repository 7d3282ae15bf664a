/*
 * A package the host project depends on.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostPackageDependency
    {
    }
}
