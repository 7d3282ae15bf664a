/*
 * Checks designer-contract types through their public members. SurfaceProcessInfo writes its
 * settings as key=value text, which the static readers parse back from a string or a file; it maps
 * runtime and configuration names to short cache tokens and releases its shadow cache lock only
 * after both shutdown steps. RemoteHandle equality and liveness follow the remote object's
 * lifetime, and the resolved document cache matches keys by project, number, address ignoring
 * case, and resource info.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.DesignTools.DesignerContract;
using Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation.Remoting;
using Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices;
using Microsoft.VisualStudio.DesignTools.Stubs;
using Microsoft.VisualStudio.DesignTools.Utility;
using Xunit;

namespace Microsoft.VisualStudio.DesignTools.Tests
{
    public class ContractTests
    {
        [Fact]
        public void SurfaceProcessInfoRoundTripsThroughProjectInfoText()
        {
            var guid = Guid.NewGuid();
            var info = new SurfaceProcessInfo { ProjectGuid = guid, Configuration = "Debug", ProjectLanguage = ProjectLanguage.VisualBasic, PlatformIdentifier = new PlatformIdentifier("UAP", new Version(10, 0)) };
            // ToString writes key=value lines, and ReadProjectInfoContent parses them back into a
            // dictionary.
            var values = SurfaceProcessInfo.ReadProjectInfoContent(info.ToString());
            Assert.Equal("VisualBasic", values["Language"]);
            // The platform is written as identifier, a space and version; an unset architecture
            // reads back as an empty string.
            Assert.Equal("UAP 10.0", values["PlatformIdentifier"]);
            Assert.Equal(string.Empty, values["Architecture"]);
            Assert.Equal(guid.ToString(), SurfaceProcessInfo.GetProjectGuidFromString(info.ToString()));
            // Text without a project guid line gives an empty string, and a line with two equals
            // signs does not throw.
            Assert.Equal(string.Empty, SurfaceProcessInfo.GetProjectGuidFromString("a=b=c" + Environment.NewLine + "x=1"));
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(path, info.ToString());
            try
            {
                Assert.Equal(values, SurfaceProcessInfo.TryReadProjectInfoFile(path));
            }
            finally
            {
                File.Delete(path);
            }
            // Once the file is deleted, TryReadProjectInfoFile gives null rather than throwing.
            Assert.Null(SurfaceProcessInfo.TryReadProjectInfoFile(path));
        }

        [Theory]
        [InlineData(".NETFramework", "D")]
        [InlineData(".NETCore", "C")]
        [InlineData(".NETCoreApp", "A")]
        [InlineData(".netcore", ".netcore")]
        public void RuntimeTokens(string runtime, string token)
        {
            // Known runtime names become one-letter tokens; matching is case-sensitive, so
            // .netcore is not recognised and comes back unchanged.
            Assert.Equal(token, new SurfaceProcessInfo { FrameworkRuntimeName = runtime }.GetRuntimeShadowCacheToken());
        }

        [Theory]
        [InlineData("Debug", "D")]
        [InlineData("Release", "R")]
        [InlineData(null, "D")]
        [InlineData("release", "release")]
        public void ConfigurationTokens(string configuration, string token)
        {
            // A null configuration counts as Debug; matching is case-sensitive, so release comes
            // back unchanged.
            Assert.Equal(token, new SurfaceProcessInfo { Configuration = configuration }.GetConfigurationShadowCacheToken());
        }

        [Fact]
        public void ShadowCacheLockIsReleasedByWhicheverShutdownStepRunsSecond()
        {
            var disposedFirst = new SurfaceProcessInfo();
            disposedFirst.Dispose();
            // The lock is still held after Dispose alone and is released only when surface
            // creation also finishes.
            Assert.True(disposedFirst.ShadowCacheLock.IsHeld);
            disposedFirst.FinishedSurfaceCreation();
            Assert.False(disposedFirst.ShadowCacheLock.IsHeld);

            var finishedFirst = new SurfaceProcessInfo();
            // Run in the other order the result is the same, so the lock is released by whichever
            // of the two steps runs second.
            finishedFirst.FinishedSurfaceCreation();
            Assert.True(finishedFirst.ShadowCacheLock.IsHeld);
            finishedFirst.Dispose();
            Assert.False(finishedFirst.ShadowCacheLock.IsHeld);
        }

        [Fact]
        public void RemoteHandleFollowsTheLifetimeToken()
        {
            var remoteObject = new RemoteObject();
            var handle = new RemoteHandle<RemoteObject>(remoteObject);
            var other = new RemoteHandle<RemoteObject>(remoteObject);
            Assert.True(handle.IsAlive);
            // Two handles to one object are equal and share a hash code.
            Assert.Equal(handle, other);
            Assert.Equal(handle.GetHashCode(), other.GetHashCode());
            Assert.Same(remoteObject, handle.Value);
            // Disposing one handle ends only that handle, which then no longer equals the live
            // one.
            other.Dispose();
            Assert.False(other.IsAlive);
            Assert.Null(other.Value);
            Assert.Null(other.EndOfLife);
            Assert.NotEqual(handle, other);
            // Ending the remote object ends every handle still tied to it, and the apartment
            // identity then reads 0.
            remoteObject.End();
            Assert.False(handle.IsAlive);
            Assert.Null(handle.Value);
            Assert.Equal(0, handle.ApartmentIdentity);
        }

        [Fact]
        public void ResolvedDocumentCacheMatchesAddressesIgnoringCase()
        {
            var cache = new HostResolvedDocumentCache();
            var project = Guid.NewGuid();
            var result = new ResolveProjectItemResult();
            cache[new HostResolvedDocumentCache.Key(project, 1, new Uri("ms-appx:///A.xaml"), null)] = result;
            // The address matches regardless of case, and a null resource info matches one holding
            // 0 and an empty string.
            Assert.Same(result, cache[new HostResolvedDocumentCache.Key(project, 1, new Uri("ms-appx:///a.XAML"), new ModernResourceInfo(0, string.Empty))]);
            // A different resource number or a different second key value makes a new key.
            Assert.False(cache.ContainsKey(new HostResolvedDocumentCache.Key(project, 1, new Uri("ms-appx:///A.xaml"), new ModernResourceInfo(2, string.Empty))));
            Assert.False(cache.ContainsKey(new HostResolvedDocumentCache.Key(project, 2, new Uri("ms-appx:///A.xaml"), null)));
            cache.Clear();
            Assert.Empty(cache);
            // After one store and one Clear, the cache reports Version 2.
            Assert.Equal(2, cache.Version);
        }
    }
}
