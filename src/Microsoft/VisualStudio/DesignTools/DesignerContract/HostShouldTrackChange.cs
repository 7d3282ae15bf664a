/*
 * Asked on each buffer change whether a change tracker records it.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public delegate bool HostShouldTrackChange();
}
