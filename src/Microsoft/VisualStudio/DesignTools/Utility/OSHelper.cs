/*
 * Facts about the operating system the process runs on.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Microsoft.VisualStudio.DesignTools.Utility
{
    public static class OSHelper
    {
        // TOKEN_INFORMATION_CLASS.TokenIsAppContainer
        private const int TokenIsAppContainer = 29;

        private static readonly Lazy<bool> isRunningInAppContainer = new Lazy<bool>(() =>
        {
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return GetTokenInformation(identity.Token, TokenIsAppContainer, out int isAppContainer, sizeof(int), out int length) && isAppContainer != 0;
            }
        });

        /// <summary>
        /// True when the process token is an AppContainer's; always false off Windows.
        /// </summary>
        public static bool IsRunningInAppContainer => isRunningInAppContainer.Value;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int informationClass, out int information, int informationLength, out int returnLength);
    }
}
