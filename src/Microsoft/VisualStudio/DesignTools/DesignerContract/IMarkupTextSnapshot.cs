/*
 * An immutable view of markup text: its length, lines and text.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IMarkupTextSnapshot
    {
        int Length { get; }

        int LineCount { get; }

        string GetText(int offset, int length);

        int GetLineFromPosition(int offset);

        int GetLineStartFromLine(int line);
    }
}
