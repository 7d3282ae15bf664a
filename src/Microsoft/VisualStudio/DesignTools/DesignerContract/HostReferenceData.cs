/*
 * An assembly reference of a host project.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostReferenceData
    {
    }
}
