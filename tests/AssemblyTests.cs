/*
 * Exercises the assembly helper and the reflection extensions against real files: the helper's own
 * library, the core library, this test assembly, and copies or plain text files written into a
 * scratch folder. A module initializer fills in ProgramW6432 before any test runs, so that
 * install-folder checks have a root to compare against. The assembly-level ProvideMetadata
 * attribute, declared locally below, makes this assembly a sample design assembly that the tests
 * copy under other names. Each test builds its inputs with Write or CopyOf and checks the helper's
 * answers, including the null, false or empty answers for missing, unreadable or wrongly named
 * files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.MetadataReader;
using Microsoft.VisualStudio.DesignTools.Tests;
using Microsoft.VisualStudio.DesignTools.Utility;
using Microsoft.VisualStudio.DesignTools.Utility.AppX;
using Microsoft.VisualStudio.DesignTools.Utility.Extensions;
using Microsoft.VisualStudio.DesignTools.Utility.Telemetry;
using Microsoft.VisualStudio.Utilities;
using Xunit;

[assembly: Microsoft.Windows.Design.Metadata.ProvideMetadata(typeof(AssemblyTests))]

namespace Microsoft.Windows.Design.Metadata
{
    // The attribute a design assembly carries, declared here so that this test assembly is one.
    [AttributeUsage(AttributeTargets.Assembly)]
    internal sealed class ProvideMetadataAttribute : Attribute
    {
        /// <summary>
        /// The constructor stores nothing, yet the test at the attribute checks reads this type
        /// argument back from metadata as AssemblyTests's full name.
        /// </summary>
        public ProvideMetadataAttribute(Type metadataProviderType)
        {
        }
    }
}

namespace Microsoft.VisualStudio.DesignTools.Tests
{
    /// <summary>
    /// xUnit creates one instance per test and calls Dispose after it, so each test gets its own
    /// scratch folder.
    /// </summary>
    public class AssemblyTests : IDisposable
    {
        /// <summary>
        /// Path of the managed assembly that defines AssemblyHelper; the tests use it as a known
        /// readable assembly that is not a design assembly.
        /// </summary>
        private static readonly string Library = typeof(AssemblyHelper).Assembly.Location;
        /// <summary>
        /// Path of the assembly that defines object; it lies inside the runtime's install folder,
        /// which the installed-assembly check relies on.
        /// </summary>
        private static readonly string CoreLibrary = typeof(object).Assembly.Location;
        /// <summary>
        /// CreateTempSubdirectory gives a new, uniquely named folder each time, so tests running at
        /// the same time do not share files.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("assembly-tests").FullName;

        // AssemblyHelper takes its install folders from ProgramW6432, which Windows sets in 64-bit
        // processes; elsewhere it points at the folder the .NET runtime is installed in.
        [ModuleInitializer]
        internal static void PointProgramFilesAtRuntime()
        {
            // Only an unset variable is replaced, so a value the process already has is kept.
            if (Environment.GetEnvironmentVariable("ProgramW6432") == null)
            {
                // Three levels up from the runtime directory reaches the folder the runtime is
                // installed in, which contains CoreLibrary.
                Environment.SetEnvironmentVariable("ProgramW6432", Path.GetFullPath(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "..", "..", "..")));
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes culture subfolders and copied assemblies.
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// Creates any missing parent folders first, so names such as de/Sample.resources.dll work,
        /// and returns the full path.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(this.folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// File.Copy without overwrite throws if the name already exists, so each name is used only
        /// once within a test.
        /// </summary>
        private string CopyOf(string source, string name)
        {
            string path = Path.Combine(this.folder, name);
            File.Copy(source, path);
            return path;
        }

        [Fact]
        public void NamesComeFromAssembliesAndFilesAndFollowFileChanges()
        {
            Assembly library = typeof(AssemblyHelper).Assembly;
            // Assert.Same expects the very same AssemblyName instance from both calls, so the
            // result is cached per assembly.
            Assert.Same(AssemblyHelper.GetAssemblyName(library), AssemblyHelper.GetAssemblyName(library));
            Assert.Null(AssemblyHelper.GetAssemblyName((Assembly)null));
            string copy = this.CopyOf(Library, "Copy.dll");
            Assert.Equal(library.GetName().FullName, AssemblyHelper.GetAssemblyNameFromPath(copy).FullName);
            // The copy is overwritten with text and given a later write time, so the path lookup
            // below must see a changed file and answer null instead of reusing the earlier name.
            File.WriteAllText(copy, "no longer an assembly");
            File.SetLastWriteTime(copy, DateTime.Now.AddMinutes(1));
            Assert.Null(AssemblyHelper.GetAssemblyNameFromPath(copy));
            // A folder and a missing file both give null rather than an exception.
            Assert.Null(AssemblyHelper.GetAssemblyNameFromPath(this.folder));
            Assert.Null(AssemblyHelper.GetAssemblyNameFromPath(Path.Combine(this.folder, "missing.dll")));
            Assert.Equal("DesignTools.Tests", AssemblyHelper.GetAssemblyFileNameWithoutExtension(typeof(AssemblyTests).Assembly));
            // The folder and the extension are removed even though the extension is upper case; in
            // System.Xml the .Xml part is kept because it is not taken as a file type.
            Assert.Equal("Foo.Bar", AssemblyHelper.TrimFileTypeFromAssemblyNameOrPath(Path.Combine(this.folder, "Foo.Bar.WINMD")));
            Assert.Equal("System.Xml", AssemblyHelper.TrimFileTypeFromAssemblyNameOrPath("System.Xml"));
            byte[] token = typeof(object).Assembly.GetName().GetPublicKeyToken();
            // A separate array with the same bytes compares equal, while an empty token against a
            // full one does not.
            Assert.True(AssemblyHelper.ComparePublicKeyTokens(token, (byte[])token.Clone()));
            Assert.False(AssemblyHelper.ComparePublicKeyTokens(token, new byte[0]));
        }

        [Fact]
        public void ReferencesAndAttributesAreReadFromMetadata()
        {
            // Reads the reference list from the file's metadata, so it includes the assembly that
            // holds the telemetry and test-support types.
            Assert.Contains(AssemblyHelper.GetReferencedAssemblies(Library), a => a.Name == "DesignTools.Stubs");
            string text = this.Write("Notes.dll", "text");
            // A text file named .dll gives null, not an empty list.
            Assert.Null(AssemblyHelper.GetReferencedAssemblies(text));
            // The reference name is matched regardless of case, since SYSTEM.RUNTIME still finds
            // System.Runtime.
            Assert.Equal(new Version(10, 0, 0, 0), AssemblyHelper.GetReferencedVersion(Library, "SYSTEM.RUNTIME"));
            Assert.Null(AssemblyHelper.GetReferencedVersion(Library, "No.Such.Reference"));
            Assert.Null(AssemblyHelper.GetReferencedVersion(text, "System.Runtime"));

            // The returned value is the attribute's string argument, here the target framework the
            // library was built for.
            Assert.True(AssemblyHelper.TryGetAttributeValueAsString(Library, "System.Runtime.Versioning.TargetFrameworkAttribute", out string framework));
            Assert.Equal(".NETCoreApp,Version=v10.0", framework);
            string tests = typeof(AssemblyTests).Assembly.Location;
            // The attribute's argument is a Type, and the string returned for it is that type's
            // full name.
            Assert.True(AssemblyHelper.TryGetAttributeValueAsString(tests, "Microsoft.Windows.Design.Metadata.ProvideMetadataAttribute", out string provider));
            Assert.Equal(typeof(AssemblyTests).FullName, provider);
            // The attribute is present, so exists is true, but its argument is not a string, so
            // the call returns false with a null value.
            Assert.False(AssemblyHelper.TryGetAttributeValueAsString(Library, "System.Runtime.CompilerServices.CompilationRelaxationsAttribute", out string relaxations, out bool exists));
            Assert.True(exists);
            Assert.Null(relaxations);
            // This attribute is present but carries no argument at all, giving the same false,
            // exists-true, null result.
            Assert.False(AssemblyHelper.TryGetAttributeValueAsString(Library, "System.Runtime.CompilerServices.ExtensionAttribute", out string extension, out exists));
            Assert.True(exists);
            Assert.Null(extension);
            // An absent attribute and an unreadable file both give false.
            Assert.False(AssemblyHelper.DoesAssemblyContainAttribute(Library, "System.CLSCompliantAttribute"));
            Assert.False(AssemblyHelper.DoesAssemblyContainAttribute(text, "System.CLSCompliantAttribute"));
        }

        [Fact]
        public void TypeInformationIsReadThroughTheUniverseAndItsResolveCallback()
        {
            var asked = new List<string>();
            // The two system files are given up front; only names they do not cover are expected
            // to reach the callback.
            string[] system = { CoreLibrary, Path.Combine(Path.GetDirectoryName(CoreLibrary), "System.Runtime.dll") };
            var interfaceNames = AssemblyHelper.GetTypeInformationFromAssembly(typeof(AssemblyTests).Assembly.Location, system, name =>
            {
                // The callback receives a full display name, and only its simple name is used to
                // find a file beside the tests.
                string simpleName = new AssemblyName(name).Name;
                asked.Add(simpleName);
                string file = Path.Combine(AppContext.BaseDirectory, simpleName + ".dll");
                // Returning null tells the helper that the name could not be found.
                return File.Exists(file) ? file : null;
            }, type => type.Name == nameof(PropertyOwner) ? type.GetInterfaces().Single().Name.Length : (int?)null).ToList();
            // Exactly one value is expected, 14 for IPropertyOwner, so types for which the
            // selector returned null are left out of the result.
            Assert.Equal(new[] { nameof(IPropertyOwner).Length }, interfaceNames);
            // The callback is expected to be asked exactly once, for DesignTools.Stubs.
            Assert.Equal(new[] { "DesignTools.Stubs" }, asked);
        }

        [Fact]
        public void ImageKindComesFromHeadersMetadataAndLoadedModules()
        {
            // Two inputs: a text file given a .dll name, and a byte-for-byte copy of the managed
            // library renamed to .winmd.
            string text = this.Write("Notes.dll", "text");
            string winmd = this.CopyOf(Library, "Sample.winmd");
            // Expected answers: false for the managed library, true for the text .dll and for the
            // .winmd copy, and false for a .txt file or a missing path, so both the extension and
            // the file's content matter.
            Assert.False(AssemblyHelper.IsNativeAssembly(Library));
            Assert.True(AssemblyHelper.IsNativeAssembly(text));
            Assert.True(AssemblyHelper.IsNativeAssembly(winmd));
            Assert.False(AssemblyHelper.IsNativeAssembly(this.Write("Notes.txt", "text")));
            Assert.False(AssemblyHelper.IsNativeAssembly(Path.Combine(this.folder, "missing.dll")));

            // The library loads and is not marked as AMD64-only or ARM-only; a text file cannot be
            // loaded and a missing file is not x86.
            Assert.True(AssemblyHelper.CanLoadAssembly(Library));
            Assert.False(AssemblyHelper.IsAmd64Assembly(Library));
            Assert.False(AssemblyHelper.IsArmAssembly(Library));
            Assert.False(AssemblyHelper.CanLoadAssembly(text));
            Assert.False(AssemblyHelper.IsX86Assembly(Path.Combine(this.folder, "missing.dll")));

            // The runtime's native module has a different file name on Windows, and the test
            // process always has it loaded.
            Assert.True(AssemblyHelper.IsNativeModuleLoaded(OperatingSystem.IsWindows() ? "coreclr" : "libcoreclr.so"));
            Assert.False(AssemblyHelper.IsNativeModuleLoaded("NoSuchModule"));
            Assert.False(AssemblyHelper.IsNativeModuleLoaded(string.Empty));

            // A version is expected only for a .winmd file that holds metadata: the .dll gives an
            // empty string, and so does a .winmd containing text.
            Assert.Equal(string.Empty, AssemblyHelper.GetWinMDRuntimeVersion(Library));
            Assert.Equal("v4.0.30319", AssemblyHelper.GetWinMDRuntimeVersion(winmd));
            Assert.Equal(string.Empty, AssemblyHelper.GetWinMDRuntimeVersion(this.Write("Text.winmd", "text")));
            // The renamed copy is not a mixed WinMD and has no WinMD framework name.
            Assert.False(AssemblyHelper.IsMixedWinMD(winmd));
            Assert.Null(AssemblyHelper.GetWinMDFrameworkName(winmd));
        }

        [Fact]
        public void DesignAssembliesNeedTheNameTheReferenceAndTheAttribute()
        {
            // This copy has a .Design.dll name and also carries the ProvideMetadata attribute.
            string designed = this.CopyOf(typeof(AssemblyTests).Assembly.Location, "Controls.Design.dll");
            // The copy passes with a version of 4.0 but not with the overload that takes no
            // version.
            Assert.True(AssemblyHelper.IsDesignAssembly(designed, new Version(4, 0)));
            Assert.False(AssemblyHelper.IsDesignAssembly(designed));
            // A .Design.dll name without the attribute fails, the attribute under a non-design
            // name fails, and a blank path fails.
            Assert.False(AssemblyHelper.IsDesignAssembly(this.CopyOf(Library, "Library.Design.dll"), new Version(4, 0)));
            Assert.False(AssemblyHelper.IsDesignAssembly(typeof(AssemblyTests).Assembly.Location, new Version(4, 0)));
            Assert.False(AssemblyHelper.IsDesignAssembly(" "));

            // Both names ending in .resources count, with or without culture and token parts and
            // whatever their prefix; the same prefix without .resources does not.
            Assert.True(AssemblyHelper.IsDesignToolsResourceAssembly("Microsoft.VisualStudio.DesignTools.Xaml.resources, Culture=de, PublicKeyToken=31bf3856ad364e35"));
            Assert.True(AssemblyHelper.IsDesignToolsResourceAssembly("System.Debug.resources"));
            Assert.False(AssemblyHelper.IsDesignToolsResourceAssembly("Microsoft.VisualStudio.DesignTools.Xaml, Culture=neutral, PublicKeyToken=31bf3856ad364e35"));
            // The skip list ignores case, as the lower-case presentationcore shows, and a null
            // name gives false.
            Assert.True(AssemblyHelper.IsKnownSkipExtensibilitySearchAssembly("System.Xml"));
            Assert.True(AssemblyHelper.IsKnownSkipExtensibilitySearchAssembly("presentationcore"));
            Assert.False(AssemblyHelper.IsKnownSkipExtensibilitySearchAssembly("MyControls"));
            Assert.False(AssemblyHelper.IsKnownSkipExtensibilitySearchAssembly(null));

            // The core library counts as installed because it lies under the folder that
            // ProgramW6432 names; an empty path does not.
            Assert.True(AssemblyHelper.IsInstalledAssembly(CoreLibrary));
            Assert.False(AssemblyHelper.IsInstalledAssembly(string.Empty));
            // The package root ends with a separator, so file names can be appended to it
            // directly.
            Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), AssemblyHelper.NuGetPackageRoot);
        }

        [Fact]
        public void SatelliteAssembliesAreFoundPerCultureFolder()
        {
            // Empty files are enough here; the not_a_culture folder checks that folders whose
            // names are not cultures are skipped.
            this.Write(Path.Combine("de", "Sample.resources.dll"), string.Empty);
            this.Write(Path.Combine("fr", "Sample.resources.dll"), string.Empty);
            Directory.CreateDirectory(Path.Combine(this.folder, "not_a_culture"));
            Assert.Equal(new[] { "de", "fr" }, AssemblyHelper.GetSatelliteAssemblyPaths("Sample", this.folder).Select(p => Path.GetFileName(Path.GetDirectoryName(p))).OrderBy(n => n));
            // de-AT is expected to fall back to the de folder, while it-IT finds neither an it nor
            // an it-IT folder, so only de is reported.
            var found = AssemblyHelper.GetSatelliteAssembliesForCultures(Path.Combine(this.folder, "Sample.dll"), new CultureInfo("de-AT"), new CultureInfo("it-IT"));
            Assert.Equal(new[] { "de" }, found.Keys);
            // Looking up DE finds the de entry, so the dictionary ignores case.
            Assert.Equal(Path.Combine(this.folder, "de", "Sample.resources.dll"), found["DE"]);
        }

        [Fact]
        public void LoadingGivesNullForWhatCannotBeLoaded()
        {
            // Load by simple name finds System.Xml; an unknown name, as a string or as an
            // AssemblyName, gives null instead of throwing.
            Assert.Equal("System.Xml", AssemblyHelper.Load("System.Xml").GetName().Name);
            Assert.Null(AssemblyHelper.Load("No.Such.Assembly"));
            Assert.Null(AssemblyHelper.Load(new AssemblyName("No.Such.Assembly")));
            // Loading the library's own path returns the assembly instance that is already loaded.
            Assert.Same(typeof(AssemblyHelper).Assembly, AssemblyHelper.LoadFrom(Library));
            var log = new List<string>();
            string text = this.Write("Notes.dll", "text");
            // Loading fails with null, and the first message sent to the log callback is the
            // failing file's path.
            Assert.Null(AssemblyHelper.LoadFrom(text, log.Add));
            Assert.Equal(new[] { text }, log.Take(1));
            // A .winmd copy and a missing file both give null from LoadFile.
            Assert.Null(AssemblyHelper.LoadFile(this.CopyOf(Library, "Sample.winmd")));
            Assert.Null(AssemblyHelper.LoadFile(Path.Combine(this.folder, "missing.dll")));
            // GetDirectory joins the assembly's folder with the given subfolder name.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(Library), "sub"), typeof(AssemblyHelper).Assembly.GetDirectory("sub"));
        }

        [Fact]
        public void TypesAreCachedAndLoadErrorsGoToTheCallback()
        {
            Assembly tests = typeof(AssemblyTests).Assembly;
            // The cached call returns the same array instance twice, while the uncached call
            // builds a new list that still contains this class.
            Assert.Same(AssemblyHelper.GetTypes(tests, null), AssemblyHelper.GetTypes(tests, null));
            Assert.Contains(typeof(AssemblyTests), AssemblyHelper.GetTypesNotCached(tests, null));

            // The exception carries a null slot and the nested enum Environment.SpecialFolder next
            // to string.
            var failing = new FailingAssembly(new ReflectionTypeLoadException(new[] { typeof(string), null, typeof(Environment.SpecialFolder) }, new Exception[0]));
            var errors = new List<Exception>();
            // With a callback, only string is returned and the exception is handed to the callback
            // once.
            Assert.Equal(new[] { typeof(string) }, AssemblyHelper.GetTypesNotCached(failing, errors.Add));
            Assert.IsType<ReflectionTypeLoadException>(Assert.Single(errors));
            // Without a callback, the same exception is thrown to the caller.
            Assert.Throws<ReflectionTypeLoadException>(() => AssemblyHelper.GetTypesNotCached(failing, null));
            // Any other exception gives an empty result and is also passed on, which brings the
            // count to two.
            Assert.Empty(AssemblyHelper.GetTypesNotCached(new FailingAssembly(new FileNotFoundException()), errors.Add));
            Assert.Equal(2, errors.Count);
            // A null assembly is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => AssemblyHelper.GetTypesNotCached(null, null));
        }

        [Fact]
        public void ReflectionExtensionsAnswerFromAccessorsAndShapes()
        {
            // A getter maps to its property and a plain method such as Flush to null; a non-public
            // setter still maps to its public property.
            Assert.Equal(typeof(Stream).GetProperty("Length"), typeof(Stream).GetProperty(typeof(Stream).GetMethod("get_Length")));
            Assert.Null(typeof(Stream).GetProperty(typeof(Stream).GetMethod("Flush", Type.EmptyTypes)));
            Assert.Equal(typeof(OperationCanceledException).GetProperty("CancellationToken"), typeof(OperationCanceledException).GetProperty(typeof(OperationCanceledException).GetMethod("set_CancellationToken", BindingFlags.Instance | BindingFlags.NonPublic)));
            // An event's remove accessor leads back to the event.
            Assert.Equal(typeof(Console).GetEvent("CancelKeyPress"), typeof(Console).GetEvent(typeof(Console).GetMethod("remove_CancelKeyPress")));
            // StreamReader's smallest constructor takes one parameter; Stream's is its protected
            // parameterless one, and passing true gives null for Stream even though that
            // constructor exists.
            Assert.Single(typeof(StreamReader).GetMinimumArityConstructor().GetParameters());
            Assert.True(typeof(Stream).GetMinimumArityConstructor().IsFamily);
            Assert.Null(typeof(Stream).GetMinimumArityConstructor(true));
            // Only the interfaces ObservableCollection declares itself are returned, not those it
            // inherits from its base collection.
            Assert.Equal(new[] { "INotifyCollectionChanged", "INotifyPropertyChanged" }, typeof(ObservableCollection<int>).GetDefinedInterfaces().Select(i => i.Name).OrderBy(n => n));
            // Stream declares five abstract properties, returned in any order and sorted here for
            // comparison.
            Assert.Equal(new[] { "CanRead", "CanSeek", "CanWrite", "Length", "Position" }, typeof(Stream).GetAbstractProperties().Select(p => p.Name).OrderBy(n => n));
            // MemoryStream throws, but only when the result is enumerated, which is why ToList is
            // needed to trigger it.
            Assert.Throws<InvalidOperationException>(() => typeof(MemoryStream).GetAbstractProperties().ToList());
            Assert.True(typeof(Console).IsStatic());
            Assert.True(typeof(Environment).GetProperty("NewLine").IsStatic());
            Assert.False(typeof(Stream).GetProperty("Length").IsPrivate());
            // Length counts as an override on MemoryStream but not on Stream, where it is
            // declared.
            Assert.True(typeof(MemoryStream).GetProperty("Length").IsOverride());
            Assert.False(typeof(Stream).GetProperty("Length").IsOverride());
            Assert.False(typeof(List<int>[]).IsDynamic());
            // The mapping reaches through by-ref, generic arguments and array elements, so every
            // int becomes long: Dictionary<int, int[]>& turns into Dictionary<long, long[]>&.
            Assert.Equal(typeof(Dictionary<long, long[]>).MakeByRefType(), ReflectionExtensions.TransformType(typeof(Dictionary<int, int[]>).MakeByRefType(), t => t == typeof(int) ? typeof(long) : t));
            // If the mapping returns null for any part, the whole result is null.
            Assert.Null(ReflectionExtensions.TransformType(typeof(List<int>), t => t == typeof(int) ? null : t));
        }

        [Fact]
        public void MetadataOnlyTypesReportTheirUniverseDisposed()
        {
            // Runtime types are neither metadata-only nor disposed.
            Assert.False(typeof(AssemblyHelper).IsMetadataOnly());
            Assert.False(typeof(List<AssemblyTests>).IsDisposed());
            Type metadataType, baseType;
            using (var universe = new DefaultUniverse())
            {
                // Types read through a DefaultUniverse are metadata-only, as are their assemblies,
                // and they stay usable only while the universe is open.
                Type[] metadataTypes = universe.LoadAssemblyFromFile(Library).GetTypes();
                metadataType = metadataTypes.First(t => t.FullName == typeof(AssemblyHelper).FullName);
                Assert.True(metadataType.IsMetadataOnly());
                Assert.True(metadataType.Assembly.IsMetadataOnly());
                Assert.False(metadataType.IsDisposed());
                Assert.True(metadataType.CanResolveAssembly());
                // GetRuntimeType maps a metadata type back to the loaded runtime type with the
                // same identity.
                Assert.Same(typeof(AssemblyHelper), ReflectionExtensions.GetRuntimeType(metadataType));
                // DataPointCollection's base type is a generic instance built inside the universe;
                // its definition, its argument and the type itself are all metadata-only, and it
                // maps back to List<DataPoint>.
                baseType = metadataTypes.First(t => t.FullName == typeof(DataPointCollection).FullName).BaseType;
                Assert.True(baseType.IsMetadataOnly());
                Assert.True(baseType.GetGenericTypeDefinition().Assembly.IsMetadataOnly());
                Assert.True(baseType.GetGenericArguments().Single().IsMetadataOnly());
                Assert.Same(typeof(List<DataPoint>), ReflectionExtensions.GetRuntimeType(baseType));
            }
            // After the using block the universe is disposed, so its types report IsDisposed and
            // can no longer resolve assemblies.
            Assert.True(metadataType.IsDisposed());
            Assert.True(baseType.IsDisposed());
            Assert.False(metadataType.CanResolveAssembly());
            // The assembly name can still be read after the universe is disposed.
            Assert.Equal(metadataType.Assembly.GetName().FullName, AssemblyHelper.GetAssemblyName(metadataType.Assembly).FullName);
        }

        [Fact]
        public void AppXManifestRoundTripsAndParsesDependsOn()
        {
            var serializer = new XmlSerializer(typeof(AppXSdkManifest));
            // DependsOn holds several identities separated by semicolons; the first contains a
            // comma that must not split it.
            var manifest = new AppXSdkManifest { DisplayName = "Sample SDK", DependsOn = "Microsoft.VCLibs, version=14.0; Sample.Core" };
            var file = new AppXSdkFileEntry { Reference = "Sample.winmd" };
            file.RegistrationEntries.Add(new AppXSdkRegistrationEntry { Type = "Sample.Widget", Implementation = "Sample.dll" });
            manifest.FileEntries.Add(file);
            string path = Path.Combine(this.folder, "SDKManifest.xml");
            using (var stream = File.Create(path))
            {
                serializer.Serialize(stream, manifest);
            }
            using (var stream = File.OpenRead(path))
            {
                var read = (AppXSdkManifest)serializer.Deserialize(stream);
                Assert.Equal("Sample SDK", read.DisplayName);
                Assert.Equal("Sample.Widget", read.FileEntries.Single().RegistrationEntries.Single().Type);
                // After the round trip DependsOn yields two identities, with the space after the
                // semicolon dropped and the comma kept.
                Assert.Equal(new[] { "Microsoft.VCLibs, version=14.0", "Sample.Core" }, read.DependencyEntries.Select(d => d.Identity));
            }
            // A manifest with no DependsOn yields an empty list rather than null.
            Assert.Empty(new AppXSdkManifest().DependencyEntries);
            // Hand-written XML checks the element and attribute names the serializer expects,
            // including toolbox items and registration entries inside a File element.
            string text = "<FileList DisplayName=\"Sample SDK\"><File Reference=\"Sample.winmd\"><ToolboxItems VSCategory=\"Sample\"><Item Type=\"Sample.Widget\" /></ToolboxItems>"
                + "<Registration Type=\"Sample.Widget\" Implementation=\"Sample.dll\" /></File></FileList>";
            var plain = (AppXSdkManifest)serializer.Deserialize(new StringReader(text));
            var plainFile = plain.FileEntries.Single();
            Assert.Equal("Sample.Widget", plainFile.ToolboxItemsEntries.Single().ItemEntries.Single().Type);
            Assert.Equal("Sample.dll", plainFile.RegistrationEntries.Single().Implementation);
        }

        /// <summary>
        /// The only type the selector at the type-information test answers for; it has exactly one
        /// interface, so Single succeeds.
        /// </summary>
        public class PropertyOwner : IPropertyOwner
        {
            public PropertyCollection Properties => null;
        }

        /// <summary>
        /// An Assembly whose GetTypes throws a given exception, used to drive the error handling of
        /// GetTypesNotCached without a broken file on disk.
        /// </summary>
        private sealed class FailingAssembly : Assembly
        {
            private readonly Exception failure;

            public FailingAssembly(Exception failure)
            {
                this.failure = failure;
            }

            public override AssemblyName GetName() => new AssemblyName("Failing");

            public override Type[] GetTypes() => throw this.failure;
        }
    }
}
