/*
 * Reports an event of a host project.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public class HostProjectEventArgs : EventArgs
    {
    }
}
