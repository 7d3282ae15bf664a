/*
 * A NuGet reference of a host project.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostNuGetReferenceData
    {
    }
}
