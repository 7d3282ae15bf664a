/*
 * Reports a change of an enumeration of host items.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostEnumerationChangedEventArgs<T> : EventArgs
    {
    }
}
