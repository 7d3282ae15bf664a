/*
 * Tells whether the code runs inside a unit-test host (a test framework's assembly is loaded into
 * the process), and whether a path lies in the WPF core SDK folder that tests resolve from.
 */
using System;
using System.IO;
using System.Linq;

namespace Microsoft.VisualStudio.DesignTools.Utility
{
    internal static class UnitTestHelper
    {
        private static readonly string[] TestHostAssemblyPrefixes = { "xunit", "nunit", "Microsoft.VisualStudio.TestPlatform", "testhost" };

        private static readonly Lazy<bool> isUnitTestEnvironment = new Lazy<bool>(() =>
            AppDomain.CurrentDomain.GetAssemblies().Any(assembly => TestHostAssemblyPrefixes.Any(prefix =>
                assembly.GetName().Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))));

        public static bool IsUnitTestEnvironment => isUnitTestEnvironment.Value;

        public static bool IsTestWpfCoreSdkLocation(string path)
        {
            var folder = Path.DirectorySeparatorChar + "Microsoft.WindowsDesktop.App";
            return path != null && path.IndexOf(folder, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
