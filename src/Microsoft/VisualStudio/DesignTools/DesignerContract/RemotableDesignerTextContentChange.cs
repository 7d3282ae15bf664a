/*
 * A change set sent across the remote boundary: the version it produced and its changes.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    [Serializable]
    public class RemotableDesignerTextContentChange
    {
        public RemotableDesignerTextContentChange(int version, int reiteratedVersion, RemotableTextChange[] changes)
        {
            Version = version;
            ReiteratedVersion = reiteratedVersion;
            Changes = changes;
        }

        public int Version { get; }

        public int ReiteratedVersion { get; }

        public RemotableTextChange[] Changes { get; }
    }
}
