// Example blocks for the designer contract types: surface process info, remote handles and the resolved-document cache.
using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.DesignTools.DesignerContract;
using Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation.Remoting;
using Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices;
using Microsoft.VisualStudio.DesignTools.Stubs;
using Microsoft.VisualStudio.DesignTools.Utility;

namespace Microsoft.VisualStudio.DesignTools.Example
{
    internal static partial class Program
    {
        /// <summary>
        /// Runs the designer contract examples. It fills a SurfaceProcessInfo and prints its text
        /// form and cache tokens, then shows the shadow-cache lock around Dispose. It also follows
        /// a RemoteHandle before and after its object ends, and checks key matching in the
        /// resolved-document cache.
        /// </summary>
        private static void ContractJobs()
        {
            Console.WriteLine("Surface process info");
            // A fixed project Guid keeps the printed text the same on every run.
            var info = new SurfaceProcessInfo
            {
                ProjectGuid = new Guid("6f1c2a54-0b0e-4c55-9d61-1c2f8f6b1e01"),
                Architecture = "x64",
                Configuration = "Release",
                ProjectLanguage = ProjectLanguage.CSharp,
                FrameworkRuntimeName = SurfaceProcessInfo.CoreAppRuntimeMoniker,
                FrameworkRuntimeVersion = "10.0",
                PlatformIdentifier = new PlatformIdentifier("UAP", new Version(10, 0)),
                TelemetrySessionId = "session-1",
            };
            // The same text is printed here and reused below by the parse, file and Guid reads, so
            // each of them reads what ToString wrote.
            var content = info.ToString();
            Console.Write(content);
            // "Mono" is not one of the three moniker constants, so the last token shows the result
            // for an unknown runtime name.
            foreach (var runtime in new[] { SurfaceProcessInfo.DesktopRuntimeMoniker, SurfaceProcessInfo.CoreRuntimeMoniker, SurfaceProcessInfo.CoreAppRuntimeMoniker, "Mono" })
            {
                info.FrameworkRuntimeName = runtime;
                Show("runtime token of " + runtime, info.GetRuntimeShadowCacheToken());
            }
            // null and "Staging" add a missing and an unknown configuration to the two usual ones.
            foreach (var configuration in new[] { "Debug", "Release", null, "Staging" })
            {
                info.Configuration = configuration;
                Show("configuration token of " + (configuration ?? "(null)"), info.GetConfigurationShadowCacheToken());
            }
            Show("ReadProjectInfoContent Language", SurfaceProcessInfo.ReadProjectInfoContent(content)["Language"]);
            // The text goes to a temp file, is read back, and the file is deleted; the next call
            // then reads the same path while it no longer exists.
            var path = Path.Combine(Path.GetTempPath(), "projectinfo-example.txt");
            File.WriteAllText(path, content);
            Show("TryReadProjectInfoFile entries", SurfaceProcessInfo.TryReadProjectInfoFile(path).Count);
            File.Delete(path);
            Show("TryReadProjectInfoFile of a missing file", SurfaceProcessInfo.TryReadProjectInfoFile(path));
            Show("GetProjectGuidFromString", SurfaceProcessInfo.GetProjectGuidFromString(content));
            // IsHeld is read after Dispose and again after FinishedSurfaceCreation, so the two
            // lines show which call releases the shadow-cache lock.
            info.Dispose();
            Show("lock held after Dispose, before creation finished", info.ShadowCacheLock.IsHeld);
            info.FinishedSurfaceCreation();
            Show("lock held after FinishedSurfaceCreation", info.ShadowCacheLock.IsHeld);

            Console.WriteLine("Remote handle");
            var remoteObject = new RemoteObject();
            var handle = new RemoteHandle<RemoteObject>(remoteObject);
            Show("IsAlive", handle.IsAlive);
            // A second handle over the same object tests whether two handles compare equal by
            // their target rather than by instance.
            Show("equals another handle on the same object", handle.Equals(new RemoteHandle<RemoteObject>(remoteObject)));
            // Ending the object after the handle was made shows what IsAlive and Value report once
            // the target has gone.
            remoteObject.End();
            Show("IsAlive after the object ended", handle.IsAlive);
            Show("Value after the object ended", handle.Value);

            Console.WriteLine("Resolved-document cache");
            var cache = new HostResolvedDocumentCache();
            var projectGuid = Guid.NewGuid();
            var result = new ResolveProjectItemResult();
            // The stored key and the lookup key share the project Guid and the 7. They differ in
            // the URI's letter case and in the resource info (null against an empty
            // ModernResourceInfo), so a true result means neither difference counts in key
            // equality.
            cache[new HostResolvedDocumentCache.Key(projectGuid, 7, new Uri("ms-appx:///Pages/Main.xaml"), null)] = result;
            // The && short-circuits, so found is compared with result only when TryGetValue
            // succeeded.
            Show("found by a key differing in case", cache.TryGetValue(new HostResolvedDocumentCache.Key(projectGuid, 7, new Uri("ms-appx:///pages/MAIN.xaml"), new ModernResourceInfo(0, string.Empty)), out var found) && found == result);
            cache.Clear();
            // Version is printed next to Count to show whether Clear changes it along with the
            // entries.
            Show("after Clear: Count, Version", cache.Count + ", " + cache.Version);
        }
    }
}
