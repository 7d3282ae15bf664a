/*
 * Formats exceptions for reports.
 */
using System;

namespace Microsoft.VisualStudio.DesignTools.Utility
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The exception's stack trace, cut to at most maxLength characters; empty when it was never
        /// thrown.
        /// </summary>
        public static string FormatStackTrace(Exception exception, int maxLength)
        {
            var stackTrace = exception.StackTrace ?? string.Empty;
            return stackTrace.Length > maxLength ? stackTrace.Substring(0, maxLength) : stackTrace;
        }
    }
}
