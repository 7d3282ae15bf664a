/*
 * A snapshot of a host text buffer: its buffer, version number and tracking points.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostTextSnapshot : IMarkupTextSnapshot
    {
        IHostTextBuffer TextBuffer { get; }

        int Version { get; }

        IHostTrackingPoint CreateTrackingPoint(int offset);
    }
}
