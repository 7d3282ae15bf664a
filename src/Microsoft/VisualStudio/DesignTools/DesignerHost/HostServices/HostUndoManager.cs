using Microsoft.VisualStudio.DesignTools.DesignerContract;

using Microsoft.VisualStudio.DesignTools.DesignerHost.Documents;

namespace Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices
{
	internal sealed partial class HostUndoManager : IHostUndoManager, IDocumentUndoStackProvider
	{
		/// <summary>
		/// Told by HostTextBuffer before its TextChanged handlers run; this manager keeps no
		/// compound undo open, so there is nothing to end.
		/// </summary>
		internal void NotifyTextChanged ()
		{
		}
	}
}
