/*
 * A project context a shared document can switch to.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class SwitchableContextData
    {
    }
}
