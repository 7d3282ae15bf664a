// The library's example: creates the real classes as the IDE host would and prints what each job returns.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.DesignTools.Example
{
    internal static partial class Program
    {
        private static void Main()
        {
            Console.WriteLine("Design-time host services example");
            // AssemblyHelper takes its install folders from ProgramW6432, which Windows sets in
            // 64-bit processes; elsewhere it points at the folder the .NET runtime is installed in.
            if (Environment.GetEnvironmentVariable("ProgramW6432") == null)
            {
                Environment.SetEnvironmentVariable("ProgramW6432", Path.GetFullPath(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "..", "..", "..")));
            }
            TextBufferJobs();
            ContractJobs();
            FeedbackJobs();
            AssemblyJobs();
        }

        private static void Show(string label, object value)
        {
            Console.WriteLine("  " + label + ": " + (value ?? "(null)"));
        }
    }
}
