/*
 * Reports changes of host items.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostItemChangesEventArgs<T> : EventArgs
    {
    }
}
