// The library's example: creates the real classes as the IDE host would and prints what each job returns.
using System;

namespace Microsoft.VisualStudio.DesignTools.Example
{
    internal static partial class Program
    {
        private static void Main()
        {
            Console.WriteLine("Design-time host services example");
            TextBufferJobs();
            ContractJobs();
            FeedbackJobs();
        }

        private static void Show(string label, object value)
        {
            Console.WriteLine("  " + label + ": " + (value ?? "(null)"));
        }
    }
}
