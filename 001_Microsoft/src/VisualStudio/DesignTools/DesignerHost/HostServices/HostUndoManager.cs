using Microsoft.VisualStudio.DesignTools.DesignerContract;

using Microsoft.VisualStudio.DesignTools.DesignerHost.Documents;

namespace Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices
{
	internal sealed partial class HostUndoManager : IHostUndoManager, IDocumentUndoStackProvider
	{
	}
}
