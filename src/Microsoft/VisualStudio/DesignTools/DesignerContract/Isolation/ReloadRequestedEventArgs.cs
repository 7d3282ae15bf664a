/*
 * Carries one flag, fixed at construction, telling reload handlers whether to show loading UI.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation
{
    public class ReloadRequestedEventArgs : EventArgs
    {
        public ReloadRequestedEventArgs(bool showLoadingUI)
        {
            ShowLoadingUI = showLoadingUI;
        }

        public bool ShowLoadingUI { get; }
    }
}
