/*
 * A range of text given by offset and length, which can be mapped onto another buffer.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostTextRange
    {
        int Offset { get; }

        int Length { get; }

        IHostTextRange MapToBuffer(IHostReadOnlyTextBuffer buffer);
    }
}
