/*
 * Reports how a host item changed.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostItemChangeTypeEventArgs : EventArgs
    {
    }
}
