/*
 * The file system access that assembly inspection goes through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Microsoft.VisualStudio.DesignTools.Utility.IO
{
    public static class AccessHelper
    {
        public static AccessService AccessService { get; } = new AccessService();
    }

    public sealed class AccessService
    {
        /// <summary>
        /// The assembly name in the file's manifest; null for a file that is no managed assembly.
        /// </summary>
        public AssemblyName GetAssemblyNameFromPath(string path)
        {
            return AssemblyHelper.GetAssemblyNameFromPath(path);
        }

        public DateTime FileGetLastWriteTime(string path)
        {
            return File.GetLastWriteTime(path);
        }

        public IEnumerable<string> DirectoryEnumerateDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateDirectories(path, searchPattern, searchOption);
        }
    }
}
