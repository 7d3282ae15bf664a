/*
 * Target frameworks that WinMD runtime versions map to.
 */
using System;
using System.Runtime.Versioning;

namespace Microsoft.VisualStudio.DesignTools.Utility
{
    /// <summary>
    /// Shared .NETCore 4.5 and 4.5.1 framework names; FrameworkName equality compares identifier,
    /// version and profile, so these work directly in comparisons.
    /// </summary>
    public static class FrameworkNames
    {
        public static readonly FrameworkName DotNetCore45 = new FrameworkName(".NETCore", new Version(4, 5));

        public static readonly FrameworkName DotNetCore451 = new FrameworkName(".NETCore", new Version(4, 5, 1));
    }
}
