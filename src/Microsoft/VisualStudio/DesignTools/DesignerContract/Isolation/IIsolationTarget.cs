/*
 * What an isolation domain is created for.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation
{
    public interface IIsolationTarget
    {
    }
}
