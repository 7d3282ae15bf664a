/*
 * Splits and joins paths. A path that ends in a directory separator names that directory.
 */
using System.IO;

namespace Microsoft.VisualStudio.DesignTools.Utility.IO
{
    public static class PathHelperBase
    {
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public static string EnsurePathEndsInDirectorySeparator(string path)
        {
            return Path.EndsInDirectorySeparator(path) ? path : path + Path.DirectorySeparatorChar;
        }

        public static string GetDirectory(string path)
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// The last part of the path, file or directory; null for a null path.
        /// </summary>
        public static string GetFileOrDirectoryName(string path)
        {
            return path == null ? null : Path.GetFileName(Path.TrimEndingDirectorySeparator(path));
        }

        public static string GetFileOrDirectoryNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(GetFileOrDirectoryName(path));
        }
    }
}
