/*
 * Answers questions about binaries in three ways: through loaded reflection objects, through
 * unmanaged metadata scopes from AssemblyMetadataHelper, and through a DefaultUniverse from the
 * metadata reader library that is disposed after each use. Two process-wide caches hold state
 * shared across calls. One is a synchronized Hashtable from Assembly to AssemblyName. The other is
 * a path-keyed dictionary whose entries are refreshed when a file's last write time changes. Load
 * and inspection methods mostly turn expected IO, image format and support failures into null or
 * false. Installation checks compare a path against folder prefixes that are computed once.
 */
namespace Microsoft.VisualStudio.DesignTools.Utility
{
    using Microsoft.MetadataReader;
    using Microsoft.VisualStudio.DesignTools.Utility.Extensions;
    using Microsoft.VisualStudio.DesignTools.Utility.Collections;
    using Microsoft.VisualStudio.DesignTools.Utility.Interop;
    using Microsoft.VisualStudio.DesignTools.Utility.IO;
    using Microsoft.VisualStudio.Silverlight;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Versioning;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    /// <summary>
    /// Provides extension methods for the <see cref="System.Reflection"/> namespace.
    /// </summary>
    public static class AssemblyHelper
    {
        /// <summary>
        /// IsDesignAssembly upper-cases the file name before the substring test, so this value must
        /// stay upper case. For example, "Foo.Design.dll" becomes "FOO.DESIGN.DLL", which contains
        /// it.
        /// </summary>
        private const string DefaultDesignerExtensionInvariant = ".DESIGN";

        /// <summary>
        /// GetWinMDRuntimeVersion needs its first, zero-length GetFileVersion call to fail with
        /// exactly this value. Any other result from that call, success included, makes it return
        /// an empty string.
        /// </summary>
        private const int HRESULT_ERROR_INSUFFICIENT_BUFFER = -2147024774;

        /// <summary>
        /// Values for the machine field of a PE file header. IsX86Assembly and IsAmd64Assembly each
        /// pass one value, while IsArmAssembly passes three, so any of those three counts as ARM.
        /// </summary>
        private const short MachineX86 = 0x14C;
        /// <summary>
        /// 0x8664 is 34404, which is above short.MaxValue of 32767. The unchecked cast wraps it to
        /// -31132, which keeps the same 16-bit pattern as the field read from the file.
        /// </summary>
        private const short MachineAmd64 = unchecked((short)0x8664);
        private const short MachineArm = 0x1C0;
        private const short MachineArmNT = 0x1C4;
        private const short MachineThumb = 0x1C2;

        /// <summary>
        /// Returns an <see cref="System.Reflection.AssemblyName"/> instance for the specified 
        /// <see cref="System.Reflection.Assembly"/> instance. 
        /// </summary>
        /// <param name="assembly">
        /// The <see cref="System.Reflection.Assembly">assembly</see>
        /// that contains the name to get.
        /// </param>
        /// <returns>
        /// An <see cref="System.Reflection.AssemblyName"/> for the specified <see cref="System.Reflection.Assembly"/>, or
        /// a <see langword="null"/> reference if <paramref name="assembly"/> is <see langword="null"/>.
        /// </returns>
        /// <remarks>
        /// Names of assemblies that have not been disposed are cached.
        /// </remarks>
        public static AssemblyName GetAssemblyName(Assembly assembly)
        {
            // A null assembly gives null rather than an exception, and nothing is cached for it.
            if (assembly == null)
            {
                return null;
            }
            // Assemblies reported as disposed skip the cache, so no entry is created or read for
            // them and the name is computed fresh on every call.
            if (assembly.IsDisposed())
            {
                return assembly.GetName();
            }
            // Only the first call for an assembly stores its name. Later calls return the same
            // AssemblyName instance, so every caller shares one object and none should modify it.
            if (!AssemblyToAssemblyNameCache.ContainsKey(assembly))
            {
                AssemblyToAssemblyNameCache[assembly] = assembly.GetName();
            }
            // The Hashtable stores values as object, hence the cast. Entries stay until
            // RemoveAssemblyFromCache drops them.
            return (AssemblyName)AssemblyToAssemblyNameCache[assembly];
        }

        internal static void RemoveAssemblyFromCache(Assembly assembly)
        {
            // Removing a key that is absent is harmless. The next GetAssemblyName call for this
            // assembly computes and stores the name again.
            if (AssemblyToAssemblyNameCache.ContainsKey(assembly))
            {
                AssemblyToAssemblyNameCache.Remove(assembly);
            }
        }

        /// <summary>
        /// Gets the runtime version string declared by a WinMD file.
        /// </summary>
        /// <param name="filePath">Path to a WinMD file disk</param>
        /// <returns>The runtime version string; an empty string if the file is not a WinMD or could not be read</returns>
        public static string GetWinMDRuntimeVersion(string filePath)
        {
            // The extension check comes before the existence check and the native calls, so any
            // non-.winmd path returns an empty string without touching the disk.
            if (!PathHelper.HasExtension(filePath, WinMDExtension))
            {
                return string.Empty;
            }

            if (!PathHelper.FileExists(filePath))
            {
                return string.Empty;
            }

            // Windows 8 returns a single runtime version string: "WindowsRuntime 1.2"
            // Windows 8.1 returns two runtime version strings in one: "CLR V4.0.30319;WindowsRuntime 1.3"
            int versionLength;
            // This is a two-call pattern. The first call passes a null buffer of length zero to
            // learn the required length through the out parameter, and it must fail with
            // insufficient buffer. A StringBuilder with that capacity is then filled by the second
            // call, which must return 0.
            if (UnsafeNativeMethods.GetFileVersion(filePath, null, 0, out versionLength) != HRESULT_ERROR_INSUFFICIENT_BUFFER) return string.Empty;
            StringBuilder buffer = new StringBuilder(versionLength);
            if (UnsafeNativeMethods.GetFileVersion(filePath, buffer, versionLength, out versionLength) != 0) return string.Empty;

            return buffer.ToString();
        }


        public static FrameworkName GetWinMDFrameworkName(string filePath)
        {
            // The mapping uses exact, ordinal comparisons. "WindowsRuntime 1.2" yields
            // DotNetCore45 and "WindowsRuntime 1.3" yields DotNetCore451. A combined string such
            // as "CLR V4.0.30319;WindowsRuntime 1.3" matches neither and gives null. So does the
            // empty string returned for non-WinMD or unreadable files.
            string runtimeVersionString = GetWinMDRuntimeVersion(filePath);
            if (IsWindows8RuntimeVersion(runtimeVersionString))
            {
                return FrameworkNames.DotNetCore45;
            }
            if (IsWindows81RuntimeVersion(runtimeVersionString))
            {
                return FrameworkNames.DotNetCore451;
            }
            return null;
        }

        private static bool IsWindows8RuntimeVersion(string runtimeVersionString)
        {
            // The comparison is whole-string and case-sensitive with no trimming, so a trailing
            // space or a different casing does not match.
            return (string.Compare(runtimeVersionString, "WindowsRuntime 1.2", StringComparison.Ordinal) == 0);
        }

        private static bool IsWindows81RuntimeVersion(string runtimeVersionString)
        {
            return (string.Compare(runtimeVersionString, "WindowsRuntime 1.3", StringComparison.Ordinal) == 0);
        }

        /// <summary>
        /// Identifies whether a WinMD is a "mixed" assembly or not
        /// </summary>
        /// <param name="filePath">Path to a WinMD on disk</param>
        /// <returns>True if WinMD file is a mixed WinMD, false otherwise</returns>
        /// <remarks>
        /// Mixed WinMDs declare both a CLR runtime version and a WindowsRuntime runtime version.
        /// </remarks>
        public static bool IsMixedWinMD(string filePath)
        {
            // Reusing GetWinMDRuntimeVersion means non-.winmd paths, missing files and failed
            // native reads all arrive here as an empty string and give false.
            string version = AssemblyHelper.GetWinMDRuntimeVersion(filePath);

            if (string.IsNullOrEmpty(version))
            {
                return false;
            }
            // Each segment is trimmed and then tested for a case-sensitive prefix. "CLR
            // V4.0.30319;WindowsRuntime 1.3" splits into "CLR V4.0.30319" and "WindowsRuntime
            // 1.3", which sets both flags and gives true. "WindowsRuntime 1.2" sets only one flag
            // and gives false.
            string[] runtimeArray = version.Split(';');
            bool clrHeaderFound = false;
            bool winMDHeaderFound = false;
            for (int i = 0; i < runtimeArray.Length; i++)
            {
                string currentRuntime = runtimeArray[i].Trim();
                if (currentRuntime.StartsWith("WindowsRuntime", StringComparison.Ordinal))
                {
                    winMDHeaderFound = true;
                }
                else if (currentRuntime.StartsWith("CLR", StringComparison.Ordinal))
                {
                    clrHeaderFound = true;
                }
            }
            return clrHeaderFound && winMDHeaderFound;
        }

        /// <summary>
        /// Retrieves whether the provided assembly path identifies is a native binary
        /// </summary>
        /// <param name="path">A string representing the disk location of an assembly that is to be provisionally evaluated as native or not.</param>
        /// <returns>A boolean representing whether the <paramref name="path"/> is for a native binary or not.</returns>
        public static bool IsNativeAssembly(string path)
        {
            // Only the existence check is wrapped. An UnauthorizedAccessException here gives
            // false, while exceptions raised by the later WinMD or metadata checks propagate to
            // the caller.
            try
            {
                if (!PathHelper.FileExists(path))
                {
                    return false;
                }            
            }
            catch (UnauthorizedAccessException)
            {
                // The file is not accessible to this process; treat it as not native.
                return false;
            }

            // The WinMD test comes first, so a .winmd file is judged by its runtime version string
            // and not by its metadata header. For .dll and .exe files, a null name from the access
            // service is read as native, whatever the reason it was null.
            if (PathHelper.HasExtension(path, WinMDExtension))
            {
                // A mixed WinMD declares a CLR runtime version; any other WinMD is native.
                return !IsMixedWinMD(path);
            }
            else if (PathHelper.HasExtension(path, new[] { AssemblyHelper.DllExtension, AssemblyHelper.ExeExtension }))
            {
                // Managed assemblies can be identified by whether they contain a managed metadata header, which includes
                // an Assembly name
                return AccessHelper.AccessService.GetAssemblyNameFromPath(path) == null;
            }

            // An existing file with any other extension counts as not native, whatever its
            // contents.
            return false;
        }

        /// <summary>
        /// Retrieves whether a native module with the name <paramref name="moduleName"/> is already loaded in the current process.
        /// In the event <paramref name="moduleName"/> does not identify an exact match for a native module, the method will test both
        /// a module that has the name <paramref name="moduleName"/> with the .dll or .exe extensions appended.
        /// </summary>
        /// <param name="moduleName">A string representing the DLL name to test for its existence in the current process</param>
        /// <returns>A boolean respresenting whether the <paramref name="moduleName"/> identifies a loaded module.</returns>
        public static bool IsNativeModuleLoaded(string moduleName)
        {
            // A null or empty name returns before any native lookup.
            if (string.IsNullOrEmpty(moduleName))
            {
                return false;
            }

            IntPtr handle = IntPtr.Zero;
            // Up to four names are tried in order, and the first successful lookup decides. "foo"
            // is tried as "foo", "foo.dll", "foo.exe" and "foo.". A name that already has ".dll"
            // is still suffixed on later attempts, giving "foo.dll.dll". The unchanged-refcount
            // flag means no handle has to be freed afterwards.
            if (NativeMethods.GetModuleHandleEx(NativeMethods.GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT, moduleName, out handle))
            {
                return handle != IntPtr.Zero;
            }

            string libraryFileDLLWithName = moduleName + AssemblyHelper.DllExtension;
            if (NativeMethods.GetModuleHandleEx(NativeMethods.GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT, libraryFileDLLWithName, out handle))
            {
                return handle != IntPtr.Zero;
            }

            string libraryFileEXEWithName = moduleName + AssemblyHelper.ExeExtension;
            if (NativeMethods.GetModuleHandleEx(NativeMethods.GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT, libraryFileEXEWithName, out handle))
            {
                return handle != IntPtr.Zero;
            }

            // A trailing dot identifies a module without an extension.
            string libraryFileDottedBaseName = moduleName + ".";
            if (NativeMethods.GetModuleHandleEx(NativeMethods.GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT, libraryFileDottedBaseName, out handle))
            {
                return handle != IntPtr.Zero;
            }

            return false;
        }

        /// <summary>
        /// Retrieves whether a native or managed assembly at <paramref name="path"/> can be loaded into the current process or not. 
        /// </summary>
        /// <param name="path">A string representing an assembly path to evaluate.</param>
        /// <returns>A boolean representing whether the assembly is able to be loaded in the current process or not.</returns>
        public static bool CanLoadAssembly(string path)
        {
            // Only the x86 machine type counts as loadable. An AMD64 or ARM binary at the path
            // gives false.
            return IsX86Assembly(path);
        }

        /// <summary>
        /// Retrieves whether a native or managed assembly at <paramref name="path"/> is compiled for the x86 architecture 
        /// or not. 
        /// </summary>
        /// <param name="path">A string representing an assembly path to evaluate.</param>
        /// <returns>A boolean representing whether the assembly is x86 or not.</returns>
        public static bool IsX86Assembly(string path)
        {
            // A one-element array restricts the match to the x86 machine value.
            return PEHeader.CheckPEHeaderForMachineType(path, new short[] { MachineX86 });
        }

        /// <summary>
        /// Retrieves whether a native or managed assembly at <paramref name="path"/> is compiled for the x64 architecture
        /// or not.
        /// </summary>
        /// <param name="path">A string representing an assembly path to evaluate.</param>
        /// <returns>A boolean representing whether the assembly is amd64 or not.</returns>
        public static bool IsAmd64Assembly(string path)
        {
            return PEHeader.CheckPEHeaderForMachineType(path, new short[] { MachineAmd64 });
        }

        /// <summary>
        /// Gets the path to the test bin directory, for a Xaml Designer
        /// associated test project.
        /// </summary>
        public static string XamlDesignerTestBinariesPath
        {
            get
            {
                // The process environment is read first. The machine-level variable is consulted
                // only when that gives null, and the user-level scope is never read. If neither is
                // set, null is returned.
                return System.Environment.GetEnvironmentVariable("XETTestFolder") ??
                    System.Environment.GetEnvironmentVariable("XETTestFolder", EnvironmentVariableTarget.Machine);
            }
        }

        /// <summary>
        /// Attempts to get the full physical path of an assembly from an 
        /// <see cref="System.Reflection.Assembly">assembly</see>. 
        /// </summary>
        /// <param name="assembly">
        /// The <see cref="System.Reflection.Assembly">assembly</see> to get the path from.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <para><paramref name="assembly"/> is <see langword="null"/>
        /// reference</para>
        /// </exception>
        /// <returns>
        /// The full path of the assembly, or <see langword="null"/>
        /// reference if path could not be determined.
        /// </returns>
        public static string GetFilePathFromAssembly(Assembly assembly)
        {
            // The null check sits outside the try, so a null argument still throws. Every other
            // failure is turned into null by the catch-all below.
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            try
            {
                // Reading CodeBase can throw, for example for dynamic assemblies. Any such
                // failure, or a failure inside the normalization, is reported as null.
                return NormalizeAssemblyCodeBase(assembly.CodeBase);
            }
            catch
            {
                // Method can't find path.
                return null;
            }
        }

        /// <summary>
        /// Convert a possibly URL based path to a local code path.
        /// </summary>
        /// <param name="candidatePath">Path that may or may not be URl based.</param>
        /// <returns>Local OS specific path.</returns>
        public static string NormalizeAssemblyCodeBase(string candidatePath)
        {
            if (candidatePath == null)
            {
                throw new ArgumentNullException("candidatePath");
            }

            Uri codeBaseUri;
            return (Uri.TryCreate(candidatePath, UriKind.Absolute, out codeBaseUri))
                ? codeBaseUri.LocalPath
                : null;
        }

        /// <summary>
        /// Retrieves whether a native or managed assembly at <paramref name="path"/> is compiled for the arm architecture 
        /// or not. 
        /// </summary>
        /// <param name="path">A string representing an assembly path to evaluate.</param>
        /// <returns>A boolean representing whether the assembly is arm or not.</returns>
        /// <remarks>
        /// Evaluates for the ARM, ARMNT and Thumb machine types. 
        /// </remarks>
        public static bool IsArmAssembly(string path)
        {
            // Three ARM-family machine values are accepted, and a match on any one of them gives
            // true.
            return PEHeader.CheckPEHeaderForMachineType(path, new short[] { MachineArm, MachineArmNT, MachineThumb });
        }

        /// <summary>
        /// Determines whether the assembly at the specified path is a Xaml Designer
        /// extension assembly.
        /// </summary>
        /// <remarks>
        /// This will test whether the assembly contains a Xaml Designer extension, and
        /// if the file is designtime, determined by whether the file name contains .Design.
        /// </remarks>
        public static bool IsDesignAssembly(string path)
        {
            // Passing null makes the two-argument overload read the referenced extensibility
            // version from the file itself.
            return AssemblyHelper.IsDesignAssembly(path, null);
        }

        /// <summary>
        /// Determines whether the assembly at the specified path is a Xaml Designer
        /// extension assembly.
        /// </summary>
        /// <remarks>
        /// This will test whether the assembly contains a Xaml Designer extension, and
        /// if the file is designtime, determined by whether the file name contains .Design.
        /// </remarks>
        public static bool IsDesignAssembly(string path, Version extensibilityAssemblyVersion)
        {
            // The checks run from cheapest to most expensive: blank path, .dll extension and name
            // pattern first, then the metadata reads. Most non-design files are rejected before
            // any file is opened. Only .dll files qualify, never .exe or .winmd.
            if (string.IsNullOrWhiteSpace(path))
                return false;
            if (!PathHelper.HasExtension(path, DllExtension))
                return false;

            // Is the assembly named according to our established pattern?
            string name = PathHelperBase.GetFileOrDirectoryName(path).ToUpperInvariant();
            // The name test is a substring match on the upper-cased name. For example,
            // "MyControls.Design.dll" passes, while "MyControls.dll" returns false immediately.
            if (!name.Contains(AssemblyHelper.DefaultDesignerExtensionInvariant))
                return false;

            // Does it contain a base reference to the Design framework?
            if (extensibilityAssemblyVersion == null)  //avoid reloading assembly across multiple calls
            {
                // A supplied version is trusted as is, so callers checking many files can pass one
                // value and skip a metadata scope per file. A null result, meaning the reference
                // is not found, makes the final test return false.
                extensibilityAssemblyVersion = GetReferencedVersion(path, "Microsoft.Windows.Design.Extensibility");
            }

            // Does it have a [ProvideMetadata] attribute?
            return PathHelper.FileExists(path) && extensibilityAssemblyVersion != null && DoesAssemblyContainAttribute(path, "Microsoft.Windows.Design.Metadata.ProvideMetadataAttribute");
        }

        /// <summary>
        /// Returns a string containing assembly name from a path.
        /// </summary>
        /// <param name="path">
        /// The path of the assembly
        /// </param>
        /// <returns>
        /// The name of the assembly name from a path, or
        /// a <see langword="null"/> reference if the path is not to an assembly.
        /// </returns>
        public static AssemblyName GetAssemblyNameFromPath(string path)
        {
            // The attribute check rejects directories and unreadable paths before any timestamp or
            // manifest read.
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            try
            {
                FileAttributes attr;
                if (!PathHelper.GetPathAttributes(path, out attr, false) || (attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    return null;
                }

                DateTime lastWriteTime;
                try
                {
                    // The last write time acts as the cache's validity stamp. Failing to read it
                    // for security or IO reasons gives null rather than a possibly stale cached
                    // name.
                    lastWriteTime = AccessHelper.AccessService.FileGetLastWriteTime(path);
                }
                catch (SecurityException)
                {
                    return null;
                }
                catch (IOException)
                {
                    return null;
                }

                // The first lookup for a path stores the timestamp with the name. A later lookup
                // with the same timestamp returns the stored tuple without opening the file, and a
                // different timestamp re-reads the manifest. Null names are cached too, so a
                // non-assembly file is not reopened until it changes. Keys ignore case, so
                // "C:\A.dll" and "c:\a.dll" share an entry.
                Tuple<DateTime, AssemblyName> candidate =
                    FileAssemblyNameCache.AddOrUpdate(
                        path,
                        key => Tuple.Create(lastWriteTime, AssemblyHelper.InternalGetAssemblyName(path)),
                        (key, currentValue) => DateTime.Compare(currentValue.Item1, lastWriteTime) == 0 ?
                            currentValue : Tuple.Create(lastWriteTime, AssemblyHelper.InternalGetAssemblyName(path)));

                return candidate.Item2;
            }
            catch (UnauthorizedAccessException)
            {
                // With XPP, paths have a good chance of being unavailable to the process.
                return null;
            }
        }

        /// <summary>
        /// Gets the filename of the specified assembly.
        /// </summary>
        /// <param name="assembly">
        /// The assembly to retrieve the filename from.
        /// </param>
        /// <returns>
        /// A <see langword="string"/> representing the filename of the specified assembly.
        /// </returns>
        public static string GetAssemblyFileNameWithoutExtension(Assembly assembly)
        {
            try
            {
                // IsDynamic is tested first because reading Location on a dynamic assembly throws.
                // An empty Location, as for an assembly loaded from bytes, also gives null.
                // "C:\bin\Foo.Bar.dll" gives "Foo.Bar".
                if (!assembly.IsDynamic && !string.IsNullOrEmpty(assembly.Location))
                {
                    return Path.GetFileNameWithoutExtension(assembly.Location);
                }
            }
            catch (NotSupportedException)
            {
                // Not supported on a dynamic assembly.
            }

            return null;
        }

        /// <summary>
        /// Returns the <see cref="System.Type">types</see> contained within the specified <paramref name="assembly"/>.
        /// </summary>
        /// <param name="assembly">
        /// The <see cref="Assembly"/> to retrieve <see cref="Type"/>s from.
        /// </param>
        /// <param name="onError">
        /// An <see cref="Action{Exception}"/> if not <see langword="null"/>, specifies 
        /// the action to execute when an <see cref="Exception"/> is thrown while evaluating the
        /// contents of the <paramref name="assembly"/>; otherwise the exception is re-thrown.
        /// </param>
        /// <returns>
        /// A <see cref="Type"/> array representing the types in <paramref name="assembly"/>, or an
        /// empty <see cref="Type"/> array upon an error being thrown and the <paramref name="onError"/>
        /// argument being <see langword="null"/>.
        /// </returns>
        public static Type[] GetTypes(Assembly assembly, Action<Exception> onError)
        {
            // The work is forwarded to AssemblyTypesPool. GetTypesNotCached below calls
            // assembly.GetTypes on every call instead.
            return AssemblyTypesPool.GetTypes(assembly, onError);
        }

        /// <summary>
        /// Extracts <see cref="Type"/> instances that we can safely use when we 
        /// get a <see cref="ReflectionTypeLoadException"/>.
        /// </summary>
        /// <param name="exception">
        /// The exception thrown while getting <see cref="Type"/> information for an <see cref="Assembly"/>.
        /// </param>
        /// <returns>
        /// A sequence of <see cref="Type"/>s obtained from <paramref name="exception"/>.
        /// </returns>
        /// <remarks>
        /// The <see cref="ReflectionTypeLoadException.Types"/> property is filled with <see langword="null"/>
        /// instances for types that failed to load, so here we extract all the non-null ones as they should be
        /// safe to use.
        /// </remarks>
        public static IEnumerable<Type> ExtractUsableTypesFromReflectionTypeLoadException(ReflectionTypeLoadException exception)
        {
            // A null exception yields an empty sequence rather than throwing.
            if (exception == null)
            {
                return Enumerable.Empty<Type>();
            }

            List<Type> usableTypes = new List<Type>();
            // Null entries for failed types are dropped, and so are nested types. An entry whose
            // IsNested check throws is silently skipped. For example, [A, null, A+Inner, B] gives
            // [A, B] in the original order.
            foreach (Type compilationType in exception.Types)
            {
                if (compilationType != null)
                {
                    try
                    {
                        // Nested types are skipped.
                        if (!compilationType.IsNested)
                        {
                            usableTypes.Add(compilationType);
                        }
                    }
                    catch
                    {
                        // Ignore any types that give us trouble
                    }
                }
            }

            return usableTypes;
        }

        /// <summary>
        /// Returns a list of all of the <see cref="System.Type">type</see> information contained in the specified assembly.
        /// </summary>
        /// <param name="assembly">
        /// The <see cref="Assembly"/> to inspect for types.
        /// </param>
        /// <param name="onError">
        /// An <see cref="Action{Exception}"/> if not <see langword="null"/>, specifies 
        /// the action to execute when an <see cref="Exception"/> is thrown while evaluating the
        /// contents of the <paramref name="assembly"/>; otherwise the exception is re-thrown.
        /// </param>
        /// <returns>
        /// A <see cref="Type"/> array representing the types in <paramref name="assembly"/>, or an
        /// empty <see cref="Type"/> array upon an error being thrown and the <paramref name="onError"/>
        /// argument being <see langword="null"/>.
        /// </returns>
        public static Type[] GetTypesNotCached(Assembly assembly, Action<Exception> onError)
        {
            // The null check precedes the try, so it throws even when onError is supplied.
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException typeLoadException)
            {
                // The special case applies only when the simple name is "platform" in any casing
                // and the content type is WindowsRuntime. It returns an empty array without
                // calling onError, even when onError is null.
                AssemblyName assemblyName = AssemblyHelper.GetAssemblyName(assembly);

                // The Windows Runtime "platform" assembly fails with a ReflectionTypeLoadException but it is safe to suppress it.
                if (string.Equals(assemblyName.Name, "platform", StringComparison.OrdinalIgnoreCase) &&
                    assemblyName.ContentType == AssemblyContentType.WindowsRuntime)
                {
                    return Type.EmptyTypes;
                }

                if (onError == null)
                {
                    // A bare throw rethrows with the original stack. When onError is given, it
                    // receives the exception first, and the caller then still gets the usable
                    // top-level types that did load.
                    throw;
                }

                onError(typeLoadException);
                return AssemblyHelper.ExtractUsableTypesFromReflectionTypeLoadException(typeLoadException).ToArray();
            }
            catch (Exception exception)
            {
                // Any other failure gives no partial result. With a handler it yields an empty
                // array after onError runs, and without one it is rethrown.
                if (onError == null)
                {
                    throw;
                }

                onError(exception);
                return Type.EmptyTypes;
            }
        }

        /// <summary>
        /// Safely gets the <see cref="AssemblyName"/> of the specified path.
        /// </summary>
        /// <param name="path">
        /// The path for the assembly to obtain an <see cref="AssemblyName"/> for.
        /// </param>
        /// <returns>
        /// An <see cref="AssemblyName"/> instance, or <see langword="null"/> when the
        /// name could not be obtained.
        /// </returns>
        private static AssemblyName InternalGetAssemblyName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            try
            {
                // AssemblyName.GetAssemblyName reads the manifest of the file without loading the
                // assembly into the domain. That is why it is used for the path cache.
                return AssemblyName.GetAssemblyName(path);
            }
            // Arguments are invalid, for example a path containing invalid characters.
            catch (ArgumentException)
            {
            }
            // File was not found or the request is for a directory.
            // Well it is a fact of life when searching for assemblies that some IO errors will occur, typically it 
            // means that the filename is not a match. Catch some dedicated IO exceptions only.
            catch (IOException ex)
            {
                // Ordinary IO failures such as a missing file mean the file is not a match and
                // give null. Only an IOException wrapping an access denial is rethrown to the
                // caller.
                if (ex.InnerException is UnauthorizedAccessException)
                {
                    // PathHelper may allow a directory at this point, because it can't detect a file exists. Throw this
                    // exception to be handled as part of the XPP exception set;
                    throw;
                }
            }
            // Calling this on "GAC" assemblies will throw a NotSupportedException.
            // We simply do not want to inspect the AssemblyName of these assemblies.
            catch (NotSupportedException)
            {
            }
            // The file does not have a valid assembly manifest.
            catch (BadImageFormatException)
            {
            }
            return null;
        }

        /// <summary>
        /// Loads the <see cref="Assembly"/> with the specified <see cref="AssemblyName"/> into the current application domain,
        /// safely handling failures.
        /// </summary>
        /// <param name="assemblyFullName">
        /// The display name of an <see cref="Assembly"/> to load.
        /// </param>
        /// <returns>
        /// The <see cref="Assembly"/> for the specified <paramref name="assemblyFullName"/> if it can be loaded,
        /// otherwise <see langword="null"/>.
        /// </returns>
        public static Assembly Load(string assemblyFullName)
        {
            try
            {
                // IOException also covers FileNotFoundException and FileLoadException, so those
                // give null. Other failures, such as an ArgumentException for a malformed display
                // name, propagate.
                return Assembly.Load(assemblyFullName);
            }
            // File does not exist.
            catch (IOException)
            {
            }
            catch (BadImageFormatException)
            {
            }
            // GAC assemblies.
            catch (NotSupportedException)
            {
            }
            return null;
        }

        /// <summary>
        /// Loads the <see cref="Assembly"/> with the specified <see cref="AssemblyName"/> into the current application domain,
        /// safely handling failures.
        /// </summary>
        /// <param name="assemblyName">
        /// A representation of an <see cref="Assembly"/> to load.
        /// </param>
        /// <returns>
        /// The <see cref="Assembly"/> for the specified <paramref name="assemblyName"/> if it can be loaded,
        /// otherwise <see langword="null"/>.
        /// </returns>
        public static Assembly Load(AssemblyName assemblyName)
        {
            try
            {
                // This has the same failure handling as the string overload. The name object goes
                // straight to Assembly.Load without validation, so a null name is not caught here.
                return Assembly.Load(assemblyName);
            }
            // File does not exist.
            catch (IOException)
            {
            }
            // File is not a valid assembly.
            catch (BadImageFormatException)
            {
            }
            // GAC assemblies.
            catch (NotSupportedException)
            {
            }
            return null;
        }

        /// <summary>
        /// Loads an <see cref="Assembly"/> into the current application domain with the specified path safely,
        /// handling failures.
        /// </summary>
        /// <param name="path">
        /// The path (or uri) of the assembly to load.
        /// </param>
        /// <returns>
        /// The <see cref="Assembly"/> instance for assembly at the specified <paramref name="path"/> if it can be loaded,
        /// otherwise <see langword="null"/>.
        /// </returns>
        public static Assembly LoadFrom(string path)
        {
            // A no-op logger keeps the failure handling of the two-argument overload but discards
            // its messages.
            return LoadFrom(path, (message) => { });
        }

        /// <summary>
        /// Loads an <see cref="Assembly"/> into the current application domain with the specified path safely,
        /// handling failures.
        /// </summary>
        /// <param name="path">
        /// The path (or uri) of the assembly to load.
        /// </param>
        /// <param name="logger">
        /// The <see cref="Action{String}"/> method to invoke when failures need to be logged to the console.
        /// </param>
        /// <returns>
        /// The <see cref="Assembly"/> instance for assembly at the specified <paramref name="path"/> if it can be loaded,
        /// otherwise <see langword="null"/>.
        /// </returns>
        public static Assembly LoadFrom(string path, Action<string> logger)
        {
            try
            {
                // A missing file gives null without logging anything, and so does a .winmd file.
                // Only failures raised by the load itself are logged.
                if (PathHelper.FileExists(path))
                {
                    if (PathHelper.HasExtension(path, AssemblyHelper.WinMDExtension))
                    {
                        // WinMD files are not loaded here.
                        return null;
                    }

                    // Assembly.LoadFrom uses the load-from context, so later requests for the same
                    // identity can resolve to this already loaded assembly.
                    return Assembly.LoadFrom(path);
                }
            }
            // File exists but does not contain an assembly manifest.
            catch (IOException ex)
            {
                // Each failure logs two entries: the path, then the exception message indented by
                // a tab. For example, "C:\x\Foo.dll" is followed by "\t" and the message.
                logger(path);
                logger("\t" + ex.Message);
            }
            // Cannot load this particular file,
            catch (BadImageFormatException ex)
            {
                logger(path);
                logger("\t" + ex.Message);
            }
            // File is "not supported" because it is from lock down zone.
            catch (NotSupportedException ex)
            {
                logger(path);
                logger("\t" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Loads an <see cref="Assembly"/> into the current application domain with the <see cref="Assembly.Location"/>
        /// specified by <paramref name="path"/> safely, handling failures.
        /// </summary>
        /// <param name="path">
        /// The path (or uri) of the assembly to load.
        /// </param>
        /// <returns>
        /// The <see cref="Assembly"/> instance for assembly at the specified <paramref name="path"/> if it can be loaded,
        /// otherwise <see langword="null"/>.
        /// </returns>
        /// <remarks>
        /// This method handles loading assemblies that identical type names, where an assembly 
        /// in a Topology directory would otherwise be evaluated as the same type within the application domain as
        /// an assembly in a designtime directory. 
        /// </remarks>
        public static Assembly LoadFile(string path)
        {
            // A no-op logger keeps the failure handling of the two-argument overload but discards
            // its messages.
            return AssemblyHelper.LoadFile(path, (message) => { });
        }

        /// <summary>
        /// Loads an <see cref="Assembly"/> into the current application domain with the <see cref="Assembly.Location"/>
        /// specified by <paramref name="path"/> safely, handling failures.
        /// </summary>
        /// <param name="path">
        /// The path (or uri) of the assembly to load.
        /// </param>
        /// <param name="logger">
        /// An <see cref="Action{String}"/> representing a delegate to use to log a failure in identifying an assembly for type information.
        /// </param>
        /// <returns>
        /// The <see cref="Assembly"/> instance for assembly at the specified <paramref name="path"/> if it can be loaded,
        /// otherwise <see langword="null"/>.
        /// </returns>
        /// <remarks>
        /// This method handles loading assemblies that identical type names, where an assembly 
        /// in a Topology directory would otherwise be evaluated as the same type within the application domain as
        /// an assembly in a designtime directory. 
        /// </remarks>
        public static Assembly LoadFile(string path, Action<string> logger = null)
        {
            // Replacing a null logger with a no-op lets every catch block call it unconditionally.
            if (logger == null)
            {
                logger = (message) => { };
            }

            try
            {
                if (PathHelper.FileExists(path))
                {
                    // WinMDs are runtime neutral and are not loaded here.
                    if (PathHelper.HasExtension(path, AssemblyHelper.WinMDExtension))
                    {
                        return null;
                    }
                    // Assembly.LoadFile loads exactly this file. Two files with the same identity
                    // in different folders therefore become two distinct Assembly objects, which
                    // is what the remarks rely on.
                    return Assembly.LoadFile(path);
                }
            }
            // File exists but does not contain an assembly manifest.
            catch (IOException ex)
            {
                logger(path);
                logger("\t" + ex.Message);
            }
            // Cannot load this particular file,
            catch (BadImageFormatException ex)
            {
                logger(path);
                logger("\t" + ex.Message);
            }
            // File is "not supported" because it is from lock down zone.
            catch (NotSupportedException ex)
            {
                logger(path);
                logger("\t" + ex.Message);
            }
            // Attempted to load an executable file.
            catch (UnauthorizedAccessException ex)
            {
                // Unlike LoadFrom, an access denial is also logged here and turned into null.
                logger(path);
                logger("\t" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Compares two <see langword="byte"/> arrays to determine if they are equal.
        /// </summary>
        /// <param name="publicKeyToken1">
        /// The first byte[] to compare.
        /// </param>
        /// <param name="publicKeyToken2">
        /// The second byte[] to compare.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the specified byte[] are equal; otherwise <see langword="false"/>.
        /// </returns>
        public static bool ComparePublicKeyTokens(byte[] publicKeyToken1, byte[] publicKeyToken2)
        {
            // The comparison is delegated to ArrayHelper.Compare, so null and length handling are
            // whatever that helper does.
            return ArrayHelper.Compare(publicKeyToken1, publicKeyToken2);
        }

        /// <summary>
        /// Trims the file type (.dll, .exe, etc) when provided a file name, path, or assembly name and type string
        /// </summary>
        /// <param name="assemblyNameOrPath">The partial or absolute assembly paths to trim the file type from</param>
        /// <returns>The file name, without the trailing file type</returns>
        public static string TrimFileTypeFromAssemblyNameOrPath(string assemblyNameOrPath)
        {
            // Path.GetFileNameWithoutExtension is used only when the extracted name ends in .dll,
            // .exe or .winmd; "C:\bin\Foo.dll" gives "Foo". Otherwise the extracted name is
            // returned unchanged, so a dotted name like "Foo.Bar" keeps ".Bar", which
            // GetFileNameWithoutExtension would have removed.
            string pathWithoutFileType = PathHelperBase.GetFileOrDirectoryName(assemblyNameOrPath);
            if ((pathWithoutFileType != null) && AssemblyHelper.EndsWithAssemblyExtension(pathWithoutFileType))
            {
                return Path.GetFileNameWithoutExtension(assemblyNameOrPath);
            }
            return pathWithoutFileType;
        }

        private static bool EndsWithAssemblyExtension(string fileName)
        {
            // The suffix tests ignore case, so "FOO.DLL" and "Foo.WinMD" both count as assembly
            // file names.
            return fileName.EndsWith(AssemblyHelper.DllExtension, StringComparison.OrdinalIgnoreCase) ||
                fileName.EndsWith(AssemblyHelper.ExeExtension, StringComparison.OrdinalIgnoreCase) ||
                fileName.EndsWith(AssemblyHelper.WinMDExtension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets types from an assembly and selects deployment state information based on a delegate.
        /// </summary>
        /// <typeparam name="T">The type of information being extracted from the targeted assembly.</typeparam>
        /// <param name="assemblyPath">The path to the assembly being inspected.</param>
        /// <param name="systemAssemblyPaths">An <see cref="IEnumerable{T}"/> of <see cref="String"/> representing assembly paths known to be system assemblies.</param>
        /// <param name="resolveAssembly">A method to retrieve an assembly path for a known assembly name.</param>
        /// <param name="extractTypeInfo">A method to extract deployable information from the types of the assembly.</param>
        /// <returns>An <see cref="System.Collections.IEnumerable"/> of deployable data. If null is returned, the type will not be included in the deployment process.</returns>
        public static IEnumerable<T> GetTypeInformationFromAssembly<T>(string assemblyPath, IEnumerable<string> systemAssemblyPaths, Func<string,string> resolveAssembly, Func<Type, T?> extractTypeInfo) where T : struct
        {
            // The universe is disposed when this block exits, so the query is materialized with
            // ToList first. A lazy sequence returned from here would be enumerated against a
            // disposed universe.
            using (Microsoft.MetadataReader.DefaultUniverse universe = new Microsoft.MetadataReader.DefaultUniverse())
            {
                // The handler runs for references the universe cannot satisfy. It asks
                // resolveAssembly for a file path by full display name, and then loads, registers
                // and returns that assembly. A null or empty path leaves the reference unresolved.
                universe.Resolve += (sender, e) =>
                {
                    string assemblyFile = resolveAssembly(e.Name.FullName);
                    if (!String.IsNullOrEmpty(assemblyFile))
                    {
                        Assembly assembly = universe.LoadAssemblyFromFile(assemblyFile);
                        universe.AddAssembly(assembly);
                        e.Target = assembly;
                    }
                };

                // System assemblies are loaded before the target, so references to them resolve
                // without reaching the callback.
                foreach (string systemAssemblyPath in systemAssemblyPaths)
                {
                    universe.LoadAssemblyFromFile(systemAssemblyPath);
                }

                Assembly targetAssembly = universe.LoadAssemblyFromFile(assemblyPath);
                // extractTypeInfo returns a nullable, and null results drop that type. Only the
                // unwrapped values are returned, in type order.
                return targetAssembly.GetTypes().Select(x => extractTypeInfo(x)).Where(x => x.HasValue).Select(x => x.Value).ToList();
            }
        }

        public static IEnumerable<AssemblyName> GetReferencedAssemblies(string assemblyPath)
        {
            try
            {
                // The returned array is produced before the universe is disposed at the end of the
                // block.
                using (DefaultUniverse universe = new DefaultUniverse())
                {
                    Assembly assembly = universe.LoadAssemblyFromFile(assemblyPath);
                    return assembly.GetReferencedAssemblies();
                }
            }
            catch (System.ArgumentException) { }
            catch (System.IO.IOException) { }
            catch (System.BadImageFormatException) { }
            catch (System.OutOfMemoryException) { }
            // The listed exceptions give null, not an empty sequence, so callers must check for
            // null. Other exceptions propagate.
            return null;            
        }

        public static Version GetReferencedVersion(string assemblyPath, string referencedAssemblyName)
        {
            // A dispenser is created per call and released in the finally block together with the
            // import scope, so nothing is kept between calls.
            AssemblyMetadataHelper.IMetaDataDispenserEx dispenserEx = AssemblyMetadataHelper.GetDispenser();
            if (dispenserEx == null)
            {
                // unlikely, so a quick null check is sufficient
                return null;
            }

            AssemblyMetadataHelper.IMetaDataAssemblyImport assemblyImport = null;
            try
            {
                assemblyImport = AssemblyMetadataHelper.OpenScope(dispenserEx, assemblyPath);
                if (assemblyImport != null)
                {
                    AssemblyNameVersion[] nameVersions = AssemblyMetadataHelper.GetAssemblyReferenceNameVersion(assemblyImport);
                    if (nameVersions != null)
                    {
                        foreach (AssemblyNameVersion nameVersion in nameVersions)
                        {
                            // The first reference whose name matches, ignoring case, wins and its
                            // version is returned. If there is no match, no scope, or no reference
                            // list, the result is null.
                            if (nameVersion.Name.Equals(referencedAssemblyName, StringComparison.OrdinalIgnoreCase))
                            {
                                return nameVersion.Version;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (assemblyImport != null)
                    AssemblyMetadataHelper.ReleaseAssemblyImport(assemblyImport);
                if (dispenserEx != null)
                    AssemblyMetadataHelper.ReleaseDispenser(dispenserEx);
            }
            return null;
        }

        /// <summary>
        /// Retrieves a boolean representing whether the assembly in the path is a framework assembly
        /// or not.
        /// </summary>
        /// <param name="path">A string representing the path to an assembly. May be a checkout path</param>
        /// <param name="includeNuGetRoot">Whether to include NuGet packages as installed assemblies or not</param>
        /// <returns>
        /// A boolean representation of whether the assembly is within an installation or system directory.
        /// </returns>
        public static bool IsInstalledAssembly(string path, bool includeNuGetRoot = false)
        {
            // The prefix tests run in order, and the first match returns true. They are plain
            // string prefixes compared without regard to case, so no path normalization is done
            // first.
            if (string.IsNullOrEmpty(path))
                return false;

            if (path.StartsWith(AssemblyHelper.ProgramFilesPath, StringComparison.OrdinalIgnoreCase))
                return true;

            // The x86 folder is tested only when it is known, so an empty value cannot turn into a
            // prefix that every path matches.
            if (string.IsNullOrEmpty(AssemblyHelper.ProgramFilesX86Path) == false &&
                path.StartsWith(AssemblyHelper.ProgramFilesX86Path, StringComparison.OrdinalIgnoreCase))
                return true;

            // The host's own folder counts as installed only when the process is not in an app
            // container.
            if (OSHelper.IsRunningInAppContainer == false &&
                path.StartsWith(AssemblyHelper.ApplicationPath, StringComparison.OrdinalIgnoreCase))
                return true;

            // This is the directory of the running common language runtime, so framework
            // assemblies loaded from it count as installed.
            if (path.StartsWith(RuntimeEnvironment.GetRuntimeDirectory(), StringComparison.OrdinalIgnoreCase))
                return true;

            if (path.StartsWith(AssemblyHelper.SystemPath, StringComparison.OrdinalIgnoreCase))
                return true;

            // Optionally treat assemblies in the NuGet package root as installed.
            bool isInPackageRoot = includeNuGetRoot && path.StartsWith(AssemblyHelper.NuGetPackageRoot, StringComparison.OrdinalIgnoreCase);
            if (isInPackageRoot)
                return true;
            
            // In unit tests, we'll resolve to the compile-time path for assemblies loaded from it rather than copy on build locations,
            // we still need to be able to resolve detailed assemblies from this folder.
            if (UnitTestHelper.IsUnitTestEnvironment && UnitTestHelper.IsTestWpfCoreSdkLocation(path))
                return true;

            return false;
        }

        /// <summary>
        /// Gets the candidate satellite assembly paths for the specified assembly.
        /// </summary>
        /// <param name="cachedAssembly">The assembly whose satellite assemblies are searched.</param>
        /// <param name="originalAssemblyDirectory">The directory that holds the culture folders.</param>
        /// <returns>The paths of the satellite assemblies, one per culture folder.</returns>
        public static IEnumerable<string> GetSatelliteAssemblyPaths(Assembly cachedAssembly, string originalAssemblyDirectory)
        {
            // Assembly.GetName is called directly, so this overload neither reads nor fills the
            // name cache.
            string assemblyName = cachedAssembly.GetName().Name;
            return GetSatelliteAssemblyPaths(assemblyName, originalAssemblyDirectory);
        }
        /// <summary>
        /// Gets the candidate satellite assembly paths for the specified assembly name.
        /// </summary>
        /// <param name="assemblyName">The simple name of the assembly.</param>
        /// <param name="originalAssemblyDirectory">The directory that holds the culture folders.</param>
        /// <returns>The paths of the satellite assemblies, one per culture folder.</returns>
        public static IEnumerable<string> GetSatelliteAssemblyPaths(string assemblyName, string originalAssemblyDirectory)
        {
            string resourceFileName = assemblyName + ".resources.dll";

            // The method is an iterator, so the directory listing happens only when the caller
            // starts enumerating. ToArray takes the listing in one pass before any item is
            // yielded.
            var cultureFolderPaths = AccessHelper.AccessService.DirectoryEnumerateDirectories(originalAssemblyDirectory, "*", SearchOption.TopDirectoryOnly).ToArray();
            foreach (string cultureSpecificFolderPath in cultureFolderPaths)
            {
                string cultureName = PathHelperBase.GetFileOrDirectoryName(cultureSpecificFolderPath);
                try
                {
                    // The lookup only decides whether the folder name is a recognized culture, and
                    // unrecognized names are skipped. The resource file is not checked, so
                    // "bin\fr\Foo.resources.dll" is yielded even if it does not exist.
                    CultureInfo.GetCultureInfo(cultureName);
                }
                catch (CultureNotFoundException)
                {
                    // Not actually a culture
                    continue;
                }
                string localizedResourcePath = PathHelperBase.Combine(cultureSpecificFolderPath, resourceFileName);
                yield return localizedResourcePath;
            }
        }

        public static IDictionary<string, string> GetSatelliteAssembliesForCultures(string assemblyPath, params CultureInfo[] cultures)
        {
            string assemblyDir = PathHelperBase.GetDirectory(assemblyPath);
            string assemblyName = PathHelperBase.GetFileOrDirectoryNameWithoutExtension(assemblyPath);
            string resourceFileName = assemblyName + ".resources.dll";

            var paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Each culture walks its parent chain until the invariant culture's empty name or a
            // null. For fr-CA the probes are fr-CA then fr. Only existing files are recorded,
            // keyed by culture name ignoring case, so later cultures sharing a parent do not add
            // it twice.
            for (int i = 0; i < cultures.Length; i++)
            {
                // fallback to parents until we reach a neutral culture
                for (var culture = cultures[i];  !string.IsNullOrEmpty(culture?.Name); culture = culture.Parent)
                {
                    if (!paths.ContainsKey(culture.Name))
                    {
                        // The probe path is assemblyDir\culture\Name.resources.dll. For example,
                        // C:\bin\Foo.dll with fr-CA probes C:\bin\fr-CA\Foo.resources.dll.
                        string path = Path.Combine(assemblyDir, culture.Name, resourceFileName);
                        if (PathHelper.FileExists(path))
                        {
                            paths[culture.Name] = path;
                        }
                    }
                }
            }

            return paths;
        }

        public static bool IsDesignToolsResourceAssembly(string assemblyName)
        {
            // A null name throws here. The first prefix test ignores case, while the three checks
            // below are ordinal and case-sensitive.
            if (assemblyName.StartsWith("System.Debug.resources", StringComparison.OrdinalIgnoreCase))
                return true;

            // Handle DesignTools resource assemblies
            // DesignTools satellite assemblies look like this: Microsoft.VisualStudio.DesignTools.Xyz.resources, Version=1.0.0.0, Culture=fr, PublicKeyToken=31bf3856ad364e35
            const string designToolsPrefix = "Microsoft.VisualStudio.DesignTools";
            const string designToolsPublicKeyToken = "31bf3856ad364e35";
            const string designToolsResourcePayload = ".resources,";
            // All three conditions must hold. The token must be the final characters, so a display
            // name with anything after the token, such as an extra property, does not match.
            if (assemblyName.StartsWith(designToolsPrefix, StringComparison.Ordinal) &&
                assemblyName.EndsWith(designToolsPublicKeyToken, StringComparison.Ordinal) &&
                assemblyName.Contains(designToolsResourcePayload))
                return true;

            // No match found
            return false;
        }

        public static bool TryGetAttributeValueAsString(string path, string attributeName, out string attributeValue)
        {
            // The existence flag is discarded, so false cannot tell a missing attribute apart from
            // a present attribute without a readable string value.
            return TryGetAttributeValueAsString(path, attributeName, out attributeValue, out _);
        }

        /// <summary>
        /// True is returned only when the attribute is found and its blob decodes as a string.
        /// attributeExists becomes true as soon as the lookup succeeds. For example, an attribute
        /// with no arguments gives attributeExists true but a result of false.
        /// </summary>
        public static bool TryGetAttributeValueAsString(string path, string attributeName, out string attributeValue, out bool attributeExists)
        {
            AssemblyMetadataHelper.IMetaDataDispenserEx dispenser = null;
            AssemblyMetadataHelper.IMetaDataAssemblyImport assemblyImport = null;
            AssemblyMetadataHelper.IMetaDataImport metadataImport = null;

            IntPtr ptrData = IntPtr.Zero;
            uint blobSize = 0;
            attributeValue = null;
            attributeExists = false;

            try
            {
                dispenser = AssemblyMetadataHelper.GetDispenser();
                if (dispenser == null)
                    return false; // Unlikely, but this is a stop gap

                assemblyImport = AssemblyMetadataHelper.OpenScope(dispenser, path);
                if (assemblyImport == null)
                    return false;

                // The assembly import object is cast to the general import interface to reach
                // GetCustomAttributeByName. If it does not support that interface, false is
                // returned.
                metadataImport = assemblyImport as AssemblyMetadataHelper.IMetaDataImport;
                if (metadataImport == null)
                    return false;

                int hRes;

                // The lookup is scoped to the assembly token, so only assembly-level attributes
                // are found. Attributes on types or members are not searched.
                int assemblyToken = assemblyImport.GetAssemblyFromScope();
                hRes = metadataImport.GetCustomAttributeByName(assemblyToken, attributeName, out ptrData, out blobSize);

                // Any result other than S_OK, including a not-found result, gives false with
                // attributeExists left false.
                if (hRes != NativeMethods.S_OK)
                    return false;

                attributeExists = true;

                if (ptrData != IntPtr.Zero && blobSize > 0)
                {
                    string stringValue;
                    if (AssemblyMetadataHelper.TryReadMetadataString(ptrData, blobSize, out stringValue))
                    {
                        attributeValue = stringValue;
                        return true; // Found a string.
                    }
                }
            }
            catch (BadImageFormatException)
            {
            }
            // The metadata API can throw CLDB_E_NO_DATA; treat it as the attribute not being found.
            catch (COMException ex)
            {
                // This HRESULT means the attribute is treated as not found and the method returns
                // false. Other COM errors propagate after the finally block has released the scope
                // and dispenser.
                if (ex.HResult == AssemblyHelper.HRESULT_CLDB_E_NO_DATA)
                {
                    return false;
                }
                throw;
            }
            finally
            {
                // The import scope is released before the dispenser that created it. Both are
                // tested for null because any early return may leave them unset.
                if (assemblyImport != null)
                {
                    AssemblyMetadataHelper.ReleaseAssemblyImport(assemblyImport);
                }
                if (dispenser != null)
                {
                    AssemblyMetadataHelper.ReleaseDispenser(dispenser);
                }
            }

            return false;
        }

        private const int HRESULT_CLDB_E_NO_DATA = -2146234101;

        public static bool DoesAssemblyContainAttribute(string path, string name)
        {
            // Only the existence flag is returned, so an attribute counts even when its value is
            // not a string. COM failures other than no-data still propagate.
            TryGetAttributeValueAsString(path, name, out _, out bool attributeExists);
            return attributeExists;
        }


        public static bool ReferencesWinRTAssembly(Assembly runtimeAssembly)
        {
            // Only direct references are examined, not the references of referenced assemblies. A
            // null assembly gives false.
            if (runtimeAssembly != null)
            {
                foreach (var referencedAssemblyName in runtimeAssembly.GetReferencedAssemblies())
                {
                    // see if this assembly directly references any WinRT assemblies
                    if (referencedAssemblyName.ContentType == AssemblyContentType.WindowsRuntime)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The extensions are stored in lower case with a leading dot. Callers such as
        /// EndsWithAssemblyExtension compare them ignoring case.
        /// </summary>
        public static readonly string WinMDExtension = ".winmd";
        public static readonly string DllExtension = ".dll";
        public static readonly string ExeExtension = ".exe";


        /// <summary>
        /// The list is wrapped with AsReadOnly, so callers cannot add or remove entries. The paths
        /// are relative and carry no root.
        /// </summary>
        public static readonly IList<string> SubRelativePathDesignTimeCandidates =
            new List<string>() {
                @"DesignTime\Debug\x86",
                @"DesignTime\Debug\neutral",
                @"DesignTime\CommonConfiguration\x86",
                @"DesignTime\CommonConfiguration\neutral"
            }.AsReadOnly();

        /// <summary>
        /// The synchronized wrapper serializes single operations. Entries hold strong references,
        /// so a cached assembly stays reachable until RemoveAssemblyFromCache removes it.
        /// </summary>
        private static Hashtable AssemblyToAssemblyNameCache =
            Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Keys ignore case. Each value pairs the file's last write time with its name, which may
        /// be null for a non-assembly file.
        /// </summary>
        private static ConcurrentDictionary<string, Tuple<DateTime, AssemblyName>> FileAssemblyNameCache =
            new ConcurrentDictionary<string, Tuple<DateTime, AssemblyName>>(StringComparer.OrdinalIgnoreCase);

        public static bool ShouldDisableShadowCache
        {
            get
            {
                // The variable is read on first access only, and later changes in the environment
                // are ignored. Any non-empty value, even "0", disables shadow caching.
                if (!shouldDisableShadowCache.HasValue)
                {
                    shouldDisableShadowCache = !String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("NO_SHADOW_CACHE"));
                }

                return shouldDisableShadowCache.Value;
            }
        }

        private static bool? shouldDisableShadowCache = null;

        /// <summary>
        /// String representing the nuget package root path
        /// </summary>
        public static string NuGetPackageRoot
        {
            get
            {
                // The value is computed once: the NUGET_PACKAGES variable if non-empty, otherwise
                // the user profile folder joined with .nuget\packages. The trailing separator
                // means the prefix test in IsInstalledAssembly does not match a sibling folder
                // whose name only begins with "packages".
                if (nuGetPackageRoot == null)
                {
                    // this is the path nuget will use, if it isn't set, or is empty.
                    const string defaultNuGetLocation = @".nuget\packages";
                    nuGetPackageRoot = System.Environment.GetEnvironmentVariable("NUGET_PACKAGES");
                    if (string.IsNullOrEmpty(nuGetPackageRoot))
                    {
                        nuGetPackageRoot = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), defaultNuGetLocation);
                    }

                    // no longer calling path.GetFullPath, since it isn't a valid check for directories it can't enumerate
                    nuGetPackageRoot = PathHelperBase.EnsurePathEndsInDirectorySeparator(nuGetPackageRoot);
                }

                return nuGetPackageRoot;
            }
        }

        /// <summary>
        /// These paths are read once when the type is first initialized, and IsInstalledAssembly
        /// uses them as prefixes.
        /// </summary>
        private static string SystemPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        /// <summary>
        /// On a 64-bit OS the ProgramW6432 variable is used, so a 32-bit process still gets the
        /// native Program Files folder rather than the x86 one it would be redirected to.
        /// </summary>
        private static string ProgramFilesPath = Environment.Is64BitOperatingSystem ? Environment.GetEnvironmentVariable("ProgramW6432") : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        private static string ProgramFilesX86Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        /// <summary>
        /// This is the folder of the host process's main module. IsInstalledAssembly treats it as
        /// installed only outside an app container.
        /// </summary>
        private static string ApplicationPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        private static string nuGetPackageRoot;

        /// <summary>
        /// Searching for extensibility metadata registration for each assembly can be expensive, some assemblies will never register any,
        /// by definition (framework assemblies, test assemblies)
        /// 
        /// These types of assemblies shoud not be considered for extensibility metadata registration, to avoid the expensive searching
        /// process.  This list can be expanded when additional type of assemblies are discovered that do not need  extensibility metadata
        /// registration.
        /// </summary>
        /// <param name="assemblyName">Assembly to inspect.</param>
        /// <returns>Whether the assembly should be skipped from reflection based searching for extensibility metadata registration.</returns>
        public static bool IsKnownSkipExtensibilitySearchAssembly(string assemblyName)
        {
            // A null or empty name gives false. The prefix tests are case-sensitive, while the
            // exact set ignores case. "System.Xml" matches by prefix. "System" matches the set
            // because the prefix needs a dot. "system.xml" matches neither.
            if (string.IsNullOrEmpty(assemblyName)) return false;

            // Start with the pattern name match: 
            // * Anything starting with "System." and non-ambiguous framework 
            // assembly names that don't have "System." as an exact prefix (For example: mscorlib)
            // * Framework assemblies that have an ambiguous prefix or are NOT part of a set, such as PresentationFramework, but
            //   may have satellite assemblies (PresentationFramework-ja).
            if (assemblyName.StartsWith("System.", StringComparison.Ordinal) ||
                assemblyName.StartsWith("Windows.", StringComparison.Ordinal) ||
                assemblyName.StartsWith("Microsoft.Win32.", StringComparison.Ordinal) ||
                assemblyName.StartsWith("Microsoft.VisualBasic.", StringComparison.Ordinal) ||
                assemblyName.StartsWith("Microsoft.CSharp.", StringComparison.Ordinal) ||
                assemblyName.StartsWith("PresentationFramework.", StringComparison.Ordinal) ||
                assemblyName.StartsWith("PresentationFramework-", StringComparison.Ordinal))
            {
                return true;
            }

            return knownSkipExtensibilitySearchAssemblyNames.Contains(assemblyName);
        }

        // Growing the framework assembly name exact-match hash
        // will improve performance, avoiding the reflection/file open
        // necessary to verify it isn't an extensibility assembly.
        private static ICollection<String> knownSkipExtensibilitySearchAssemblyNames = new HashSet<string>(
            new string[] { 
                "mscorlib", "PresentationCore", "PresentationCore-CommonResources", "PresentationFramework",
                "WindowsBase", "netstandard", "Microsoft.VisualBasic", "UIAutomationClient", "UIAutomationClientSideProviders",
                "UIAutomationProvider", "UIAutomationTypes", "PresentationUI", "System", "Windows", "Accessibility", 
                "ReachFramework", "Microsoft.CSharp", "WindowsFormsIntegration",
                "Microsoft.UI.Xaml.Markup"
            }, StringComparer.OrdinalIgnoreCase);


        /// <summary>
        /// Returns the directory of the specified <see cref="System.Reflection.Assembly"/>.
        /// </summary>
        /// <param name="assembly">
        /// The <see cref="System.Reflection.Assembly"/> to retrieve the directory from.
        /// </param>
        /// <param name="additionalSubdirectory">
        /// The additional subdirectory to add to the assembly directory.
        /// </param>
        /// <returns>
        /// The directory of the specified <paramref name="assembly"/>.
        /// </returns>
        public static string GetDirectory(this Assembly assembly, string additionalSubdirectory = null)
        {
            assembly = assembly ?? Assembly.GetCallingAssembly();
            var uriPath = new Uri(assembly.CodeBase, UriKind.Absolute);
            var directoryPath = Path.GetDirectoryName(uriPath.LocalPath);
            if (!string.IsNullOrEmpty(additionalSubdirectory))
                directoryPath = Path.Combine(directoryPath, additionalSubdirectory);
            return directoryPath;
        }
    }
}
