/*
 * Whether and how a host project's assemblies are mocked.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public enum MockingMode
    {
    }
}
