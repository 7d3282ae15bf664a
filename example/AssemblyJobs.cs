// Example blocks for AssemblyHelper, the reflection extensions and the AppX SDK manifest, over
// assemblies on this machine and files the example writes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.MetadataReader;
using Microsoft.VisualStudio.DesignTools.Utility;
using Microsoft.VisualStudio.DesignTools.Utility.AppX;
using Microsoft.VisualStudio.DesignTools.Utility.Extensions;

namespace Microsoft.VisualStudio.DesignTools.Example
{
    internal static partial class Program
    {
        /// <summary>
        /// Runs the assembly examples in a fixed order, all inside one temporary folder. It first
        /// writes a text file named like an assembly and a .winmd copy of the library. It then
        /// prints each helper and reflection result through Show and round-trips an SDK manifest
        /// through XmlSerializer. The folder is deleted only on the last line, so an exception on
        /// the way leaves it on disk.
        /// </summary>
        private static void AssemblyJobs()
        {
            // The library's own file stands in as a real managed assembly, and the core library's
            // file serves as a second one that sits in the runtime folder.
            string library = typeof(AssemblyHelper).Assembly.Location;
            string coreLibrary = typeof(object).Assembly.Location;
            // System.Runtime.dll is taken from the same folder as the core library, so both
            // reference paths handed to GetTypeInformationFromAssembly point into the installed
            // runtime.
            string systemRuntime = Path.Combine(Path.GetDirectoryName(coreLibrary), "System.Runtime.dll");
            // CreateTempSubdirectory creates a new uniquely named folder under the temp path, so
            // repeated runs don't collide over the files copied into it.
            string folder = Directory.CreateTempSubdirectory("assembly-jobs").FullName;
            // The file gets a .dll name but plain text content, so every call given textFile shows
            // how a helper deals with a file that is not a PE image.
            string textFile = Path.Combine(folder, "Notes.dll");
            File.WriteAllText(textFile, "This is no assembly.");
            // The copy keeps the library's managed bytes under a .winmd extension, which lets the
            // winmd checks run on a file whose name and content disagree.
            string winmd = Path.Combine(folder, "Sample.winmd");
            File.Copy(library, winmd);

            Console.WriteLine("Assemblies: names");
            Show("GetAssemblyName(library)", AssemblyHelper.GetAssemblyName(typeof(AssemblyHelper).Assembly));
            Show("GetAssemblyNameFromPath(runtime)", AssemblyHelper.GetAssemblyNameFromPath(coreLibrary));
            Show("GetAssemblyNameFromPath(text file)", AssemblyHelper.GetAssemblyNameFromPath(textFile));
            Show("GetAssemblyFileNameWithoutExtension", AssemblyHelper.GetAssemblyFileNameWithoutExtension(typeof(Program).Assembly));
            // One argument is a full path ending in .dll and the other a bare name with no
            // extension, so both forms the method accepts appear in one line.
            Show("TrimFileTypeFromAssemblyNameOrPath(path, name)", AssemblyHelper.TrimFileTypeFromAssemblyNameOrPath(library) + ", " + AssemblyHelper.TrimFileTypeFromAssemblyNameOrPath("System.Xml"));
            byte[] token = typeof(object).Assembly.GetName().GetPublicKeyToken();
            // The clone holds equal bytes in a separate array, so the first comparison tests
            // content rather than reference identity. The second compares the runtime's token with
            // this example assembly's token.
            Show("ComparePublicKeyTokens(runtime, runtime / library)", AssemblyHelper.ComparePublicKeyTokens(token, (byte[])token.Clone()) + " / " + AssemblyHelper.ComparePublicKeyTokens(token, typeof(Program).Assembly.GetName().GetPublicKeyToken()));

            Console.WriteLine("Assemblies: references");
            // Only the first four names are printed, and the trailing ellipsis is appended
            // whatever the real count is.
            Show("GetReferencedAssemblies(library)", string.Join(", ", AssemblyHelper.GetReferencedAssemblies(library).Select(a => a.Name).Take(4)) + ", ...");
            Show("GetReferencedAssemblies(text file)", AssemblyHelper.GetReferencedAssemblies(textFile));
            Show("GetReferencedVersion(library, System.Runtime)", AssemblyHelper.GetReferencedVersion(library, "System.Runtime"));
            // The bool result is discarded, so a failed read is visible only through framework.
            // Show prints (null) if framework is left null.
            AssemblyHelper.TryGetAttributeValueAsString(library, "System.Runtime.Versioning.TargetFrameworkAttribute", out string framework);
            Show("TargetFrameworkAttribute value", framework);
            // This overload adds a flag that separates "attribute present" from "string argument
            // read". That matters for an attribute like this one, whose constructor takes no
            // string.
            bool hasString = AssemblyHelper.TryGetAttributeValueAsString(library, "System.Runtime.CompilerServices.RuntimeCompatibilityAttribute", out _, out bool compatibilityFound);
            Show("RuntimeCompatibilityAttribute (no string argument): string read, attribute found", hasString + ", " + compatibilityFound);
            Show("DoesAssemblyContainAttribute(library, CLSCompliant)", AssemblyHelper.DoesAssemblyContainAttribute(library, "System.CLSCompliantAttribute"));
            // Collects one entry per callback request, so the line after the call can show which
            // references the helper asked the example to locate.
            var resolved = new List<string>();
            // The first lambda maps an assembly display name to a file path or null. The second
            // returns the interface count for public classes and null for every other type. ToList
            // materializes the sequence once, so Count and Sum read the same list.
            var publicClasses = AssemblyHelper.GetTypeInformationFromAssembly(library, new[] { coreLibrary, systemRuntime },
                name =>
                {
                    // AssemblyName parses a display name such as "System.Xml, Version=...,
                    // Culture=neutral" and keeps only the simple name for the file lookup.
                    string simpleName = new AssemblyName(name).Name;
                    // Only the example's output folder is searched. A name with no file there is
                    // recorded with "(not here)", and null is returned for it.
                    string file = Path.Combine(AppContext.BaseDirectory, simpleName + ".dll");
                    bool found = File.Exists(file);
                    resolved.Add(simpleName + (found ? "" : " (not here)"));
                    return found ? file : null;
                },
                type => type.IsPublic && type.IsClass ? type.GetInterfaces().Length : (int?)null).ToList();
            Show("GetTypeInformationFromAssembly: public classes, interfaces they implement", publicClasses.Count + ", " + publicClasses.Sum());
            // Distinct folds repeated requests for the same simple name into one entry.
            Show("references resolved through the callback", string.Join(", ", resolved.Distinct()));

            Console.WriteLine("Assemblies: image kind");
            // The three inputs are a managed library, a text file and a managed image under a
            // .winmd name, one of each kind.
            Show("IsNativeAssembly(library / text file / winmd copy)", AssemblyHelper.IsNativeAssembly(library) + " / " + AssemblyHelper.IsNativeAssembly(textFile) + " / " + AssemblyHelper.IsNativeAssembly(winmd));
            Show("CanLoadAssembly(library / text file)", AssemblyHelper.CanLoadAssembly(library) + " / " + AssemblyHelper.CanLoadAssembly(textFile));
            Show("IsX86/IsAmd64/IsArm(runtime)", AssemblyHelper.IsX86Assembly(coreLibrary) + "/" + AssemblyHelper.IsAmd64Assembly(coreLibrary) + "/" + AssemblyHelper.IsArmAssembly(coreLibrary));
            // The module name passed depends on the OS: "coreclr" on Windows and "libcoreclr.so"
            // elsewhere. "NoSuchModule" supplies a name no process loads.
            string runtimeModule = OperatingSystem.IsWindows() ? "coreclr" : "libcoreclr.so";
            Show("IsNativeModuleLoaded(" + runtimeModule + " / NoSuchModule)", AssemblyHelper.IsNativeModuleLoaded(runtimeModule) + " / " + AssemblyHelper.IsNativeModuleLoaded("NoSuchModule"));
            // The results are wrapped in quotes so that an empty version string shows as '' rather
            // than as a blank.
            Show("GetWinMDRuntimeVersion(library / winmd copy)", "'" + AssemblyHelper.GetWinMDRuntimeVersion(library) + "' / '" + AssemblyHelper.GetWinMDRuntimeVersion(winmd) + "'");
            Show("IsMixedWinMD(winmd copy)", AssemblyHelper.IsMixedWinMD(winmd));

            Console.WriteLine("Assemblies: design assemblies and installs");
            // The copy differs from the library only in its .Design.dll file name. Any difference
            // between the first two results therefore comes from the name alone, and the third
            // adds a Version 4.0 argument on the same file.
            string designCopy = Path.Combine(folder, "Sample.Design.dll");
            File.Copy(library, designCopy);
            Show("IsDesignAssembly(library / design-named copy / with version)", AssemblyHelper.IsDesignAssembly(library) + " / " + AssemblyHelper.IsDesignAssembly(designCopy) + " / " + AssemblyHelper.IsDesignAssembly(designCopy, new Version(4, 0)));
            // The argument is a full display name with culture de, as a satellite resource
            // assembly of the design tools would carry.
            Show("IsDesignToolsResourceAssembly", AssemblyHelper.IsDesignToolsResourceAssembly("Microsoft.VisualStudio.DesignTools.Xaml.resources, Version=17.0.0.0, Culture=de, PublicKeyToken=31bf3856ad364e35"));
            Show("IsKnownSkipExtensibilitySearchAssembly(System.Xml / PresentationCore / MyControls)", AssemblyHelper.IsKnownSkipExtensibilitySearchAssembly("System.Xml") + " / " + AssemblyHelper.IsKnownSkipExtensibilitySearchAssembly("PresentationCore") + " / " + AssemblyHelper.IsKnownSkipExtensibilitySearchAssembly("MyControls"));
            Show("IsInstalledAssembly(runtime / empty)", AssemblyHelper.IsInstalledAssembly(coreLibrary) + " / " + AssemblyHelper.IsInstalledAssembly(string.Empty));
            // Three subfolders are made: two named after real cultures and one whose name is no
            // valid culture name.
            foreach (string culture in new[] { "de", "fr-FR", "not_a_culture" })
            {
                Directory.CreateDirectory(Path.Combine(folder, culture));
            }
            // Only the de folder receives a Sample.resources.dll file, and its content is empty.
            // The fr-FR folder and the invalid one stay empty, so the listing shows which folders
            // the helper reports.
            File.WriteAllText(Path.Combine(folder, "de", "Sample.resources.dll"), string.Empty);
            // Paths are made relative to the temp folder and sorted, so the output depends neither
            // on the folder's random name nor on the order the helper returns.
            Show("GetSatelliteAssemblyPaths", string.Join(", ", AssemblyHelper.GetSatelliteAssemblyPaths("Sample", folder).Select(p => Path.GetRelativePath(folder, p)).OrderBy(p => p)));
            // Sample.dll is never written; only its path is passed. de-AT has no folder of its
            // own, while de does, so the pairs show what the helper does for a specific culture
            // whose parent culture has a satellite.
            Show("GetSatelliteAssembliesForCultures(de-AT, fr-FR)", string.Join(", ", AssemblyHelper.GetSatelliteAssembliesForCultures(Path.Combine(folder, "Sample.dll"), new CultureInfo("de-AT"), new CultureInfo("fr-FR")).Select(p => p.Key + "=" + Path.GetRelativePath(folder, p.Value))));
            Show("NuGetPackageRoot", AssemblyHelper.NuGetPackageRoot);

            Console.WriteLine("Assemblies: loading and types");
            // Only the second load maps null to "(null)". If the first returned null, `?.` would
            // yield null and the concatenation would print an empty string in its place.
            Show("Load(System.Xml / No.Such.Assembly)", AssemblyHelper.Load("System.Xml")?.GetName().Name + " / " + (AssemblyHelper.Load("No.Such.Assembly")?.GetName().Name ?? "(null)"));
            var log = new List<string>();
            Show("LoadFrom(library)", AssemblyHelper.LoadFrom(library).GetName().Name);
            // log.Add is the logging callback, so log.Count is the number of lines the helper
            // wrote while trying the text file.
            Show("LoadFrom(text file), logged", (AssemblyHelper.LoadFrom(textFile, log.Add) == null) + ", " + log.Count + " lines");
            Show("LoadFile(winmd copy)", AssemblyHelper.LoadFile(winmd));
            int errors = 0;
            // The error callback only counts. Because the string is built left to right, GetTypes
            // has finished and every callback has run before errors is read.
            Show("GetTypes(example), errors", AssemblyHelper.GetTypes(typeof(Program).Assembly, e => errors++).Length + ", " + errors);
            // GetDirectory is an extension on Assembly, and the result is shown relative to the
            // example's base directory to keep the machine's path out of the output.
            Show("GetDirectory(example, sub)", Path.GetRelativePath(AppContext.BaseDirectory, typeof(Program).Assembly.GetDirectory("sub")));

            Console.WriteLine("Assemblies: reflection extensions");
            // get_Length is the name C# gives the getter of Stream.Length, and add_CancelKeyPress
            // the add accessor of Console.CancelKeyPress. Each line maps an accessor method back
            // to the member it belongs to.
            Show("GetProperty(Stream, get_Length)", typeof(Stream).GetProperty(typeof(Stream).GetMethod("get_Length")));
            Show("GetEvent(Console, add_CancelKeyPress)", typeof(Console).GetEvent(typeof(Console).GetMethod("add_CancelKeyPress")));
            // StreamReader has many public constructors of different parameter counts, which gives
            // the minimum-arity choice something to pick from.
            Show("GetMinimumArityConstructor(StreamReader)", typeof(StreamReader).GetMinimumArityConstructor());
            // ObservableCollection<int> inherits most of its interfaces from Collection<int> and
            // declares the change-notification ones itself. The result therefore shows whether
            // inherited interfaces are included.
            Show("GetDefinedInterfaces(ObservableCollection<int>)", string.Join(", ", typeof(ObservableCollection<int>).GetDefinedInterfaces().Select(i => i.Name)));
            // Stream declares CanRead, CanSeek, CanWrite, Length and Position as abstract, so the
            // printed list can be checked against these five.
            Show("GetAbstractProperties(Stream)", string.Join(", ", typeof(Stream).GetAbstractProperties().Select(p => p.Name)));
            Show("IsStatic(Console), IsStatic(Environment.NewLine), IsPrivate(Stream.Length)", typeof(Console).IsStatic() + ", " + typeof(Environment).GetProperty("NewLine").IsStatic() + ", " + typeof(Stream).GetProperty("Length").IsPrivate());
            // MemoryStream overrides Length, while Stream declares it abstract, so the pair
            // contrasts an override with the declaration it overrides.
            Show("IsOverride(MemoryStream.Length / Stream.Length)", typeof(MemoryStream).GetProperty("Length").IsOverride() + " / " + typeof(Stream).GetProperty("Length").IsOverride());
            // The mapping swaps int for long and returns every other type unchanged. The input
            // nests int inside both a generic argument and an array, so the output shows how far
            // the swap reaches.
            Show("TransformType(List<int>[], int->long)", ReflectionExtensions.TransformType(typeof(List<int>[]), t => t == typeof(int) ? typeof(long) : t));
            // The universe loads assemblies as metadata, separate from the runtime's loaded types,
            // and hands out Type objects of its own.
            using (var universe = new DefaultUniverse())
            {
                Type[] metadataTypes = universe.LoadAssemblyFromFile(library).GetTypes();
                // The type with AssemblyHelper's full name is picked from the universe's copy of
                // the library, so it can be compared against typeof(AssemblyHelper).
                Type metadataType = metadataTypes.First(t => t.FullName == typeof(AssemblyHelper).FullName);
                Show("runtime type: IsMetadataOnly, IsDisposed", typeof(AssemblyHelper).IsMetadataOnly() + ", " + typeof(AssemblyHelper).IsDisposed());
                Show("universe type: IsMetadataOnly, IsDisposed", metadataType.IsMetadataOnly() + ", " + metadataType.IsDisposed());
                Show("GetRuntimeType(universe type) is the loaded type", ReflectionExtensions.GetRuntimeType(metadataType) == typeof(AssemblyHelper));
                // The base type is taken from a universe type, and the lines below read its flags
                // before and after the universe is disposed.
                Type baseType = metadataTypes.First(t => t.FullName == typeof(Utility.Telemetry.DataPointCollection).FullName).BaseType;
                Show("universe DataPointCollection's base type " + baseType.Name + ": IsMetadataOnly, IsDisposed", baseType.IsMetadataOnly() + ", " + baseType.IsDisposed());
                Show("universe type: CanResolveAssembly", metadataType.CanResolveAssembly());
                // Dispose is called inside the using block so the same Type objects can still be
                // queried after disposal. The using statement then disposes the universe again on
                // exit.
                universe.Dispose();
                Show("universe type after Dispose: IsDisposed, CanResolveAssembly", metadataType.IsDisposed() + ", " + metadataType.CanResolveAssembly());
                Show("its base type after Dispose: IsDisposed", baseType.IsDisposed());
            }

            Console.WriteLine("Assemblies: AppX SDK manifest");
            string manifestPath = Path.Combine(folder, "SDKManifest.xml");
            // One serializer instance writes the manifest and reads it back, so both directions
            // use the same XML mapping.
            var serializer = new XmlSerializer(typeof(AppXSdkManifest));
            // DependsOn holds two "name, version=" entries separated by a semicolon.
            // DependencyEntries is read from the deserialized copy, so its output reflects the
            // text after the XML round trip.
            var written = new AppXSdkManifest { DisplayName = "Sample SDK", TargetFramework = ".NETCore, version=v4.5.1", DependsOn = "Microsoft.VCLibs, version=14.0; Sample.Core, version=1.0" };
            written.FileEntries.Add(new AppXSdkFileEntry { Reference = "Sample.winmd", Implementation = "Sample.dll" });
            using (var stream = File.Create(manifestPath))
            {
                serializer.Serialize(stream, written);
            }
            AppXSdkManifest manifest;
            // Reading back from the file instead of reusing written shows only the values that
            // survive XmlSerializer.
            using (var stream = File.OpenRead(manifestPath))
            {
                manifest = (AppXSdkManifest)serializer.Deserialize(stream);
            }
            Show("DisplayName, TargetFramework", manifest.DisplayName + ", " + manifest.TargetFramework);
            Show("files", string.Join(", ", manifest.FileEntries.Select(f => f.Reference + " -> " + f.Implementation)));
            Show("DependsOn", string.Join(" | ", manifest.DependencyEntries.Select(d => d.Identity)));

            // The recursive delete removes the copies, the culture folders and the manifest
            // together.
            Directory.Delete(folder, true);
        }
    }
}
