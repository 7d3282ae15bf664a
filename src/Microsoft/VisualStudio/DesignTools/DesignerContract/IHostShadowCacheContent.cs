/*
 * Tracks a shadow cache in two phases: AddItem and AddFolder register sources and destinations,
 * and SyncMedia and SyncFolder later copy whatever is pending, unless forceCopyNow asks for an
 * immediate copy; CacheFileFromText writes one file straight from text. Lookups go through
 * FindCachedItem, which can return null, and GetCachedPath, which falls back to the path it was
 * given. RemoveItem drops an entry and may defer deletion, and CleanUpDeletedContent later clears
 * files left with no entry. FlagCacheForReset changes later copies so that timestamps are ignored.
 */
using System.Threading;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostShadowCacheContent
    {
        string ShadowCacheFolder { get; }

        /// <summary>
        /// A long, so totals past int's limit of about 2 GB still fit.
        /// </summary>
        long BytesCopiedToCache { get; }

        /// <summary>
        /// Reported beside HadPathTooLongCopyFailures; the contract does not say whether one
        /// failure kind also sets the other flag.
        /// </summary>
        bool HadAssemblyCopyFailures { get; }

        /// <summary>
        /// Lets callers tell path length failures apart without parsing errors.
        /// </summary>
        bool HadPathTooLongCopyFailures { get; }

        /// <summary>
        /// Attempt to discover the version from a source file if the file is an known managed assembly, otherwise just return the assembly name.
        /// </summary>
        string FindAssemblyVersionFromSourceDirectory(string assemblyName);

        /// <summary>
        /// If the specified path has been cached, return the cached path location.
        /// </summary>
        /// <param name="path">The origin path that might have been cached</param>
        /// <returns>The cached path or null</returns>
        string FindCachedItem(string path);

        /// <summary>
        /// A file or directory to cache in the shadow cache
        /// </summary>
        void AddItem(string source, string destination, bool forceCopyNow = false);

        /// <summary>
        /// A folder to cache in the shadow cache
        /// </summary>
        void AddFolder(string source, string destination, bool forceCopyNow = false);

        /// <summary>
        /// Get the location of the destination path. If the destination path doesn't have a separate shadow cache location,
        /// just return the destination path.
        /// </summary>
        string GetCachedPath(string path);

        /// <summary>
        /// Cache the specified file immediately.
        /// </summary>
        void CacheFileFromText(string path, string text);

        /// <summary>
        /// Removes cached content does not clean it up.
        /// </summary>
        /// <param name="deleteNow">Whether the content should be cleaned up now (or later)</param>
        void RemoveItem(string path, bool deleteNow = false);

        /// <summary>
        /// Move any pending items into the cache.
        /// </summary>
        /// <remarks>
        /// This should be called on a worker thread prior to runtime asset
        /// initialization.
        /// </remarks>
        void SyncMedia(CancellationToken cancellationToken);

        /// <summary>
        /// Move any pending folders into the cache.
        /// </summary>
        /// <param name="cancellationToken">Whether to cancel the operation</param>
        void SyncFolder(CancellationToken cancellationToken);

        /// <summary>
        /// Once this call is made, all updated content relative to the cache will be copied regardless of timestamp.
        /// </summary>
        void FlagCacheForReset();

        /// <summary>
        /// Clean up any cached items that exist under the shadow cache folder but there is no entry under cachedPathMap
        /// </summary>
        void CleanUpDeletedContent();
    }
}
