/*
 * What the host needs to create a project item.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostDocumentCreationInfo
    {
    }
}
