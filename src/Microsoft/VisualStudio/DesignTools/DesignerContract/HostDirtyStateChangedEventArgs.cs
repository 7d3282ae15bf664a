/*
 * Raised when a buffer's dirty state changes.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostDirtyStateChangedEventArgs : EventArgs
    {
    }
}
