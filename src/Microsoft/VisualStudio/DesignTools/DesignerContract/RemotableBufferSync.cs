/*
 * A buffer's full text with its version, for a complete resync of the remote side.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    [Serializable]
    public class RemotableBufferSync
    {
        public RemotableBufferSync(string text, int version, int reiteratedVersion)
        {
            Text = text;
            Version = version;
            ReiteratedVersion = reiteratedVersion;
        }

        public string Text { get; }

        public int Version { get; }

        public int ReiteratedVersion { get; }
    }
}
