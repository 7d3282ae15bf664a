/*
 * Stand-in for the kernel32 and mscoree calls of Utility.Interop, which can't be had here:
 * GetModuleHandleEx looks the name up among this process's loaded modules, and GetFileVersion
 * reads the metadata version string of the file with System.Reflection.Metadata.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text;

namespace Microsoft.VisualStudio.DesignTools.Utility.Interop
{
    public static class NativeMethods
    {
        public const int S_OK = 0;

        public const uint GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT = 0x00000002;

        public static bool GetModuleHandleEx(uint flags, string moduleName, out IntPtr handle)
        {
            // A trailing dot names a module without an extension.
            string name = moduleName.EndsWith(".", StringComparison.Ordinal) ? moduleName.TrimEnd('.') : moduleName;
            foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
            {
                if (string.Equals(module.ModuleName, name, StringComparison.OrdinalIgnoreCase))
                {
                    handle = module.BaseAddress;
                    return true;
                }
            }

            handle = IntPtr.Zero;
            return false;
        }
    }

    public static class UnsafeNativeMethods
    {
        private const int HRESULT_ERROR_INSUFFICIENT_BUFFER = unchecked((int)0x8007007A);
        private const int HRESULT_BAD_FORMAT = unchecked((int)0x8007000B);

        /// <summary>
        /// Copies the file's metadata version string into the buffer. The length, which counts
        /// the terminating null, is always returned; a buffer that is null or too short fails with
        /// insufficient buffer.
        /// </summary>
        public static int GetFileVersion(string path, StringBuilder buffer, int bufferLength, out int versionLength)
        {
            versionLength = 0;
            string version;
            try
            {
                using (var peReader = new PEReader(File.OpenRead(path)))
                {
                    if (!peReader.HasMetadata)
                    {
                        return HRESULT_BAD_FORMAT;
                    }
                    version = peReader.GetMetadataReader().MetadataVersion;
                }
            }
            catch (BadImageFormatException)
            {
                return HRESULT_BAD_FORMAT;
            }

            versionLength = version.Length + 1;
            if (buffer == null || bufferLength < versionLength)
            {
                return HRESULT_ERROR_INSUFFICIENT_BUFFER;
            }
            buffer.Append(version);
            return 0;
        }
    }
}
