/*
 * Creates the isolation domains of a host project.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation
{
    public interface IIsolationDomainFactory
    {
    }
}
