/*
 * Carries data between the host and a surface process over a pipe.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IPipeDataBridge
    {
    }
}
