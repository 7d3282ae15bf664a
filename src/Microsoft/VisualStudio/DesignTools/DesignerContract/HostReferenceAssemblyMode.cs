/*
 * How a host project resolves reference assemblies.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public enum HostReferenceAssemblyMode
    {
    }
}
