/*
 * File checks on paths: extension, existence and attributes.
 */
using System;
using System.IO;
using System.Linq;

namespace Microsoft.VisualStudio.DesignTools.Utility.IO
{
    public static class PathHelper
    {
        /// <summary>
        /// True when the path ends in one of the extensions, ignoring case.
        /// </summary>
        public static bool HasExtension(string path, params string[] extensions)
        {
            string extension = Path.GetExtension(path);
            return extensions.Any(e => string.Equals(extension, e, StringComparison.OrdinalIgnoreCase));
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Reads the attributes of a file or directory. A path that can't be read gives false,
        /// unless throwOnError asks for the exception.
        /// </summary>
        public static bool GetPathAttributes(string path, out FileAttributes attributes, bool throwOnError)
        {
            try
            {
                attributes = File.GetAttributes(path);
                return true;
            }
            catch (Exception e) when (!throwOnError && (e is IOException || e is UnauthorizedAccessException || e is ArgumentException))
            {
                attributes = default(FileAttributes);
                return false;
            }
        }
    }
}
