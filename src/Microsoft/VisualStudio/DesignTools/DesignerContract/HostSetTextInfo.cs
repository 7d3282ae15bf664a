/*
 * One replacement of a batch edit: location, length of the replaced text and the new text.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    [Serializable]
    public class HostSetTextInfo
    {
        public HostSetTextInfo(int location, int length, string text)
        {
            Location = location;
            Length = length;
            Text = text;
        }

        public int Location { get; }

        public int Length { get; }

        public string Text { get; }
    }
}
