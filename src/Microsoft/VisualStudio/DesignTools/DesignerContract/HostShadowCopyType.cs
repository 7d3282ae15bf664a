/*
 * Shadow copy scope: Unknown 0, PlatformOnly 1, All 2 by implicit numbering.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public enum HostShadowCopyType : int
    {
        Unknown = 0,

        PlatformOnly,

        All,
    }
}
