/*
 * Wraps an editor text buffer in a SharedBuffer and then a HostTextBuffer, which gives the
 * designer its buffer interface.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices {

	using Microsoft.VisualStudio.DesignTools.DesignerContract;
	using Microsoft.VisualStudio.Text;

	public static class HostTextBufferFactory
	{
		public static IHostTextBuffer CreateHostTextBuffer (ITextBuffer buffer)
		{
			return new HostTextBuffer (new SharedBuffer (buffer));
		}

	}
}
