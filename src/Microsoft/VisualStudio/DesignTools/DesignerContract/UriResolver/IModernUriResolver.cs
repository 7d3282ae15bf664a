/*
 * Resolves modern resource URIs for a project.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract.UriResolver
{
    public interface IModernUriResolver
    {
    }
}
