/*
 * Holds the settings and shutdown state of one surface process: build and runtime choices,
 * identifiers, shadow cache handles and telemetry values. The two token methods shorten runtime
 * and configuration names to one-letter codes, and names they do not know pass through unchanged.
 * ToString writes selected settings as key=value lines, and ReadProjectInfoContent,
 * TryReadProjectInfoFile and GetProjectGuidFromString parse such text back into a dictionary.
 * Shutdown is split between Dispose and FinishedSurfaceCreation. When the two run one after the
 * other, the ShadowCacheLock is disposed by whichever runs second, so the lock is not released
 * while creation is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.VisualStudio.DesignTools.Utility;
using Microsoft.VisualStudio.DesignTools.Utility.IO;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    /// <summary>
    /// The debugger shows Configuration and RuntimeArchitecture without quotes, for example Debug
    /// x86.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Configuration,nq} {RuntimeArchitecture,nq}")]
    public sealed class SurfaceProcessInfo : IDisposable
    {
        /// <summary>
        /// Each moniker pairs with the one-letter token that GetRuntimeShadowCacheToken returns for
        /// it. Matching is ordinal and case-sensitive, so ".netframework" gets no token.
        /// </summary>
        public const string DesktopRuntimeMoniker = ".NETFramework";
        public const string DesktopRuntimeMonikerShadowCacheToken = "D";

        public const string CoreRuntimeMoniker = ".NETCore";
        public const string CoreRuntimeMonikerShadowCacheToken = "C";

        public const string CoreAppRuntimeMoniker = ".NETCoreApp";
        public const string CoreAppRuntimeMonikerShadowCacheToken = "A";

        /// <summary>
        /// Configuration tokens reuse letters from the runtime tokens ("D" is in both), so a token
        /// identifies its value only within its own kind.
        /// </summary>
        public const string DebugConfiguration = "Debug";
        public const string DebugConfigurationShadowCacheToken = "D";

        public const string ReleaseConfiguration = "Release";
        public const string ReleaseConfigurationShadowCacheToken = "R";

        /// <summary>
        /// These are the keys of the lines ToString writes and ReadProjectInfoContent reads back. A
        /// value that contains '=' makes its line unreadable, so that key is lost.
        /// </summary>
        public const string ProjectInfoSchemaProjectGuid = "ProjectGuid";
        public const string ProjectInfoSchemaSurfaceProcessIdentifier = "SurfaceProcessIdentifier";
        public const string ProjectInfoSchemaArchitecture = "Architecture";
        public const string ProjectInfoSchemaConfiguration = "Configuration";
        public const string ProjectInfoSchemaLanguage = "Language";
        public const string ProjectInfoSchemaShadowCopyType = "ShadowCopyType";
        public const string ProjectInfoSchemaShadowCopyWorkerType = "ShadowCopyWorkerType";
        public const string ProjectInfoSchemaFrameworkRuntimeName = "FrameworkRuntimeName";
        public const string ProjectInfoSchemaFrameworkRuntimeVersion = "FrameworkRuntimeVersion";
        public const string ProjectInfoSchemaPlatformIdentifier = "PlatformIdentifier";
        public const string ProjectInfoSchemaFrameworkRuntimeAssemblyVersion = "FrameworkRuntimeAssemblyVersion";
        public const string ProjectInfoSchemaTelemetrySessionId = "TelemetrySessionId";

        /// <summary>
        /// Set by FinishedSurfaceCreation. It tells Dispose whether it may dispose the
        /// ShadowCacheLock now or must leave that to FinishedSurfaceCreation.
        /// </summary>
        private bool surfaceCreationFinished;

        public string Configuration { get; set; }

        public string Architecture { get; set; }

        public string RuntimeArchitecture { get; set; }

        public ProjectLanguage ProjectLanguage { get; set; }

        public PlatformIdentifier PlatformIdentifier { get; set; }

        public string FrameworkRuntimeAssemblyVersion { get; set; }

        /// <summary>
        /// Indicates the rendering mismatch between System.Runtime.dll of the target Framework and
        /// System.Runtime.dll of .NET Core SDK.
        /// </summary>
        public bool IsCoreRuntimeMismatch { get; set; }

        public Guid ProjectGuid { get; set; }

        /// <summary>
        /// Dispose cancels this source, and FinishedSurfaceCreation checks it to learn whether
        /// shutdown was requested during creation.
        /// </summary>
        public CancellationTokenSource CancellationSource { get; } = new CancellationTokenSource();

        /// <summary>
        /// The framework runtime name, e.g. .NETFramework
        /// </summary>
        public string FrameworkRuntimeName { get; set; } = string.Empty;

        /// <summary>
        /// The framework runtime version, e.g. 472
        /// </summary>
        public string FrameworkRuntimeVersion { get; set; } = string.Empty;

        public Guid SurfaceProcessIdentifier { get; set; }

        public IHostShadowCacheContent ShadowCacheContent { get; set; }

        public HostShadowCopyType ShadowCopyType { get; set; }

        public HostPlatformOnlyReason PlatformOnlyReason { get; set; }

        public ISurfaceProcess Process { get; set; }

        public IHostShadowCopyWorker ShadowCopyWorker { get; set; }

        /// <summary>
        /// Created with the instance and disposed only by Dispose or FinishedSurfaceCreation,
        /// following the order rule kept by surfaceCreationFinished.
        /// </summary>
        public ShadowCacheLock ShadowCacheLock { get; } = new ShadowCacheLock();

        public string TapAssemblyFolder { get; set; }

        public int PackageRuntimeAssemblyCount { get; set; }

        public int ShadowCacheCreationAttemptCount { get; set; }

        public string TelemetrySessionId { get; set; }

        public string SurfaceProcessPath { get; set; }

        /// <summary>
        /// Returns the runtime shadow cache token (a short code that represents the runtime)
        /// </summary>
        /// <returns>The runtime shadow cache token</returns>
        public string GetRuntimeShadowCacheToken()
        {
            // An unknown name passes through as its own token. For example ".NETCore" gives "C",
            // "Other" stays "Other", the empty default stays empty and null stays null.
            string shadowCacheToken = FrameworkRuntimeName;
            if (string.Equals(FrameworkRuntimeName, CoreRuntimeMoniker, StringComparison.Ordinal))
            {
                shadowCacheToken = CoreRuntimeMonikerShadowCacheToken;
            }
            else if (string.Equals(FrameworkRuntimeName, DesktopRuntimeMoniker, StringComparison.Ordinal))
            {
                shadowCacheToken = DesktopRuntimeMonikerShadowCacheToken;
            }
            else if (string.Equals(FrameworkRuntimeName, CoreAppRuntimeMoniker, StringComparison.Ordinal))
            {
                shadowCacheToken = CoreAppRuntimeMonikerShadowCacheToken;
            }

            return shadowCacheToken;
        }

        public static Dictionary<string, string> TryReadProjectInfoFile(string projectInfoPath)
        {
            Dictionary<string, string> projectInfo = null;

            // A missing file gives null. An existing file with no valid lines gives an empty
            // dictionary instead.
            if (File.Exists(projectInfoPath))
            {
                // An IOException (such as a locked file) or an IndexOutOfRangeException also
                // leaves the result null. Other exceptions propagate to the caller.
                try
                {
                    projectInfo = ReadProjectInfoContent(File.ReadAllText(projectInfoPath));
                }
                catch (IOException)
                {
                }
                catch (System.IndexOutOfRangeException)
                {
                }
            }

            return projectInfo;
        }

        public static Dictionary<string, string> ReadProjectInfoContent(string content)
        {
            // content must not be null, because calling Split on it would throw.
            var projectInfo = new Dictionary<string, string>();

            // Only Environment.NewLine separates lines, and empty lines are skipped. Text with
            // other line endings stays one line holding several '=', so it is ignored.
            string[] lines = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                // Only lines with exactly one '=' are kept, and keys and values are not trimmed.
                // For example "Language=CSharp" is kept, "Language=" gives an empty value, and
                // "a=b=c" is ignored. A later duplicate key overwrites the earlier one.
                string[] linePair = line.Split(new[] { '=' });
                if (linePair != null && linePair.Length == 2)
                {
                    projectInfo[linePair[0]] = linePair[1];
                }
            }

            return projectInfo;
        }

        /// <summary>
        /// Returns the project GUID from the given project info
        /// </summary>
        /// <returns>The project guid</returns>
        public static string GetProjectGuidFromString(string projectInfoContent)
        {
            // Gives an empty string when the key is absent. For text produced by ToString it gives
            // the Guid in the default hyphenated "D" format.
            var projectInfo = ReadProjectInfoContent(projectInfoContent);
            if (projectInfo != null && projectInfo.TryGetValue(ProjectInfoSchemaProjectGuid, out string projectGuid))
            {
                return projectGuid;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the configuration shadow cache token (a short code that represents the configuration)
        /// </summary>
        /// <returns>The configuration shadow cache token</returns>
        public string GetConfigurationShadowCacheToken()
        {
            // A null Configuration counts as Debug and gives "D". Matching is case-sensitive, so
            // "release" and "Staging" are returned unchanged.
            string configuration = Configuration ?? DebugConfiguration;

            string shadowCacheToken = configuration;
            if (string.Equals(configuration, DebugConfiguration, StringComparison.Ordinal))
            {
                shadowCacheToken = DebugConfigurationShadowCacheToken;
            }
            else if (string.Equals(configuration, ReleaseConfiguration, StringComparison.Ordinal))
            {
                shadowCacheToken = ReleaseConfigurationShadowCacheToken;
            }

            return shadowCacheToken;
        }

        /// <summary>
        /// Indicates that creating the surface process finished. Some of this information is needed to able
        /// to shutdown the process safely (e.g. ShadowCacheLock). This method releases the necessary data.
        /// </summary>
        public void FinishedSurfaceCreation()
        {
            // The flag is set first. A Dispose after this point disposes the lock itself, while a
            // Dispose before it leaves the lock to the check below.
            surfaceCreationFinished = true;

            if (CancellationSource.IsCancellationRequested)
            {
                // Cancellation was requested while the surface process was being created
                ShadowCacheLock.Dispose();
            }
        }

        /// <summary>
        /// Request to shut down the surface process
        /// </summary>
        public void Dispose()
        {
            // Cancellation is requested in every case. The lock is disposed here only once
            // creation has finished; otherwise FinishedSurfaceCreation disposes it when it sees
            // the cancellation.
            CancellationSource.Cancel();

            if (surfaceCreationFinished)
            {
                ShadowCacheLock.Dispose();
            }
        }

        public override string ToString()
        {
            var infoBuilder = new StringBuilder();
            // Each setting becomes one line ended by AppendLine, in the format
            // ReadProjectInfoContent reads. Null values print as empty text, and Guids use the
            // default "D" format.
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaProjectGuid, ProjectGuid.ToString());
            infoBuilder.AppendLine();
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaSurfaceProcessIdentifier, SurfaceProcessIdentifier);
            infoBuilder.AppendLine();
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaArchitecture, Architecture ?? string.Empty);
            infoBuilder.AppendLine();
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaConfiguration, Configuration ?? string.Empty);
            infoBuilder.AppendLine();
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaLanguage, ProjectLanguage);
            infoBuilder.AppendLine();
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaShadowCopyType, ShadowCopyType.ToString());
            infoBuilder.AppendLine();

            // Only the worker's type name is recorded. A null worker gives an empty value.
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaShadowCopyWorkerType, ShadowCopyWorker?.GetType()?.Name);
            infoBuilder.AppendLine();
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaFrameworkRuntimeName, FrameworkRuntimeName ?? string.Empty);
            infoBuilder.AppendLine();
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaFrameworkRuntimeVersion, this.FrameworkRuntimeVersion);
            infoBuilder.AppendLine();
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaPlatformIdentifier, PlatformIdentifier?.ToString() ?? string.Empty);
            infoBuilder.AppendLine();
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaFrameworkRuntimeAssemblyVersion, this.FrameworkRuntimeAssemblyVersion);
            infoBuilder.AppendLine();
            infoBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", ProjectInfoSchemaTelemetrySessionId, TelemetrySessionId);
            infoBuilder.AppendLine();

            return infoBuilder.ToString();
        }

        /// <summary>
        /// Keys compare ignoring case, so "Phase" and "phase" name the same entry.
        /// </summary>
        public Dictionary<string, object> TelemetryProperties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }
}
