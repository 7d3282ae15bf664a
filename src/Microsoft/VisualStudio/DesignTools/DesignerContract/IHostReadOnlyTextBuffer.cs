/*
 * Read access to a text buffer: its length, text, line/column locations and line starts, text ranges that track edits or stay frozen, a frozen copy and tracking points.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostReadOnlyTextBuffer
    {
        int Length { get; }

        IHostTextLocation GetLocation(int offset);

        int GetLineStartFromPosition(int offset);

        int GetPositionFromLine(int line);

        string GetText(int offset, int length);

        IHostTextRange CreateRange(int offset, int length);

        IHostTextRange FreezeRange(IHostTextRange textRange);

        IHostReadOnlyTextBuffer Freeze();

        IHostTrackingPoint CreateTrackingPoint(int offset);
    }
}
