/*
 * Isolation kinds as explicit int values, from None at 0 to Process at 4.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation
{
    public enum DomainIsolationType : int
    {
        None = 0,

        ProtectionZone = 1,

        MetadataAppDomain = 2,

        AppDomain = 3,

        Process = 4,
    }
}
