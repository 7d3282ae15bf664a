/*
 * A one-based line and zero-based column in a text buffer.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostTextLocation
    {
        int Line { get; }

        int Column { get; }
    }
}
