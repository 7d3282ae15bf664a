/*
 * Copies what the surface process needs: the payload, whose local or share path
 * CopySurfaceProcessPayload returns, the tap assembly into a given diagnostic folder, and project
 * content asynchronously. HasAppXbf sits beside TryEvictAppXbfAsync, which reports its outcome as
 * a bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostShadowCopyWorker
    {
        bool HasAppXbf { get; }

        /// <summary>
        /// Copies the shadow copy worker payload to the expected location.
        /// </summary>
        /// <returns>The path to the payload on the local disk (or a share).</returns>
        string CopySurfaceProcessPayload(CancellationToken cancelToken);

        /// <summary>
        /// Copies tap assembly to the shadow cache
        /// </summary>
        void EnsureTapAssemblyInFolder(string xamlDiagnosticFolder);

        Task CopyProjectContentAsync(CancellationToken cancelToken);

        Task<bool> TryEvictAppXbfAsync(CancellationToken cancellationToken);

        Task FixupResourcePriFileAsync(string packageName, CancellationToken cancellationToken);
    }
}
