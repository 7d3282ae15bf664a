/*
 * Gives the wrapper that relays the genuine editor buffer to a remote side.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IBufferWrapperProvider
    {
        ITextBufferWrapper GenuineBuffer { get; }
    }
}
