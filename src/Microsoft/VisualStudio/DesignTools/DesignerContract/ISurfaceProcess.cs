/*
 * Handle on a running surface process, identified by a Guid and an OS process id. Callers can Kill
 * it, wait with a millisecond timeout, and watch Exited, HasExited and IsForceKilled;
 * GeneratingWatson and RecordExitReasonForWatson carry crash-report details.
 */
using Microsoft.VisualStudio.DesignTools.Utility;
using Microsoft.VisualStudio.DesignTools.Utility.Feedback;

using System;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface ISurfaceProcess : IDisposable
    {
        event EventHandler<EventArgs> GeneratingWatson;

        event EventHandler<EventArgs> Exited;

        bool HasExited { get; }

        ProcessStatus Status { get; }

        bool IsForceKilled { get; }

        bool IsDebuggerAttached { get; }

        void Kill();

        void WaitForExit(int timeoutInMilliseconds);

        Guid Identifier { get; }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        int ProcessId { get; }

        void RecordExitReasonForWatson(WatsonTracker.ShutdownReason reason);
    }
}
