using System;

namespace Microsoft.VisualStudio.TextTemplating {
    /// <summary>
    /// Represents a monitor for the compiled template assembly cache.
    /// </summary>
    public sealed class AssemblyCacheMonitor : MarshalByRefObject {
        /// <summary>
        /// Create a new instance of the AssemblyCacheMonitor
        /// </summary>
        public AssemblyCacheMonitor() {
        }
    }
}
