/*
 * One change sent across the remote boundary: old position and length, and the new text.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    [Serializable]
    public class RemotableTextChange
    {
        public RemotableTextChange(int oldPosition, int oldLength, string newText)
        {
            OldPosition = oldPosition;
            OldLength = oldLength;
            NewText = newText;
        }

        public int OldPosition { get; }

        public int OldLength { get; }

        public string NewText { get; }
    }
}
