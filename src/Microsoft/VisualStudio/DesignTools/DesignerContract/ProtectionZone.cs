/*
 * The security zone a host project lies in.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public enum ProtectionZone
    {
    }
}
