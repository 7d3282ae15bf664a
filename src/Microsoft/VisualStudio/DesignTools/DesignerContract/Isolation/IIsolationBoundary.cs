/*
 * Wraps an isolation boundary of a given DomainIsolationType: it creates typed RemoteHandle
 * instances of IRemoteObject types, raises unhandled exceptions and restarts, and handles
 * shutdown. Shutdown is split into CanShutdown, which asks, and Shutdown(force), which returns a
 * bool; QueryShutdown uses CancelEventHandler, so a listener can set Cancel. Exception state is
 * also readable through properties.
 */
using Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation.Remoting;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation
{
    public interface IIsolationBoundary
    {
        DomainIsolationType IsolationType { get; }

        event CancelEventHandler QueryShutdown;

        event EventHandler ShutdownStarted;

        event EventHandler ShutdownFinished;

        event UnhandledExceptionEventHandler UnhandledException;

        event EventHandler<ReloadRequestedEventArgs> ReloadRequested;

        event EventHandler ReachedIdle;

        RemoteHandle<T> CreateInstance<[SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")] T>(Type type) where T : IRemoteObject;

        /// <summary>
        /// The module path array defaults to null, so callers without stack module paths may leave
        /// it out.
        /// </summary>
        void RaiseUnhandledException(Exception exception, bool terminal, string[] exceptionStackTraceModulePaths = null);

        void RaiseRestarting();

        bool CanShutdown();

        bool Shutdown(bool force);

        bool HasException { get; }

        UnhandledExceptionEventArgs UnhandledExceptionEventArgs { get; }
    }
}
