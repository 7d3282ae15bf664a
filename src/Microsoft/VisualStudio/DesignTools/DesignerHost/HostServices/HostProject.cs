/*
 * Declares the abstract project contract that the designer host works against. Every member is
 * abstract, including the events, so a concrete subclass supplies all behaviour and this class
 * keeps no state of its own. The members are grouped into regions for project identity, content
 * and configuration events, items, references, item search, XAML resource URIs, identifier rules,
 * settings, assembly resolution, telemetry, switchable contexts, package dependencies and Windows
 * resource lookup. Because the class implements several contract interfaces at once, one instance
 * can be handed to code that expects any of them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.VisualStudio.DesignTools.DesignerContract;
using Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation;
using Microsoft.VisualStudio.DesignTools.DesignerContract.UriResolver;
using Microsoft.VisualStudio.DesignTools.Utility;
using Microsoft.VisualStudio.DesignTools.Utility.Telemetry;

namespace Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices
{
	public abstract partial class HostProject : IHostProject, IHostProjectInfo, IHostSharedAssetsHeadProject, IIsolationTarget, IProjectTelemetry, IDisposable
	{
		/// <summary>
		/// The constructor is protected and empty, so the class can only be created through a
		/// subclass, and no base initialization runs before the subclass constructor.
		/// </summary>
		protected HostProject ()
		{

		}

		#region Invalidation

		/// <summary>
		/// The events are abstract, so each subclass provides its own add and remove storage and
		/// decides when to raise them. The base class raises none of them.
		/// </summary>
		public abstract event EventHandler<EventArgs> Invalidating;
		public abstract event EventHandler<EventArgs> Invalidated;

		#endregion

		#region Project file

		/// <summary>
		/// Only getters are declared here, so callers can read these project identity and build
		/// values but cannot change them through this contract.
		/// </summary>
		public abstract IIsolationDomainFactory DomainFactory { get; }
		public abstract PlatformIdentifier PlatformIdentifier { get; }

		public abstract string Identifier { get; }
		public abstract Guid ProjectGuid { get; }
		public abstract Guid LanguageGuid { get; }
		public abstract string TargetAssemblyName { get; }
		public abstract string ProjectName { get; }
		public abstract string ProjectRoot { get; }
		public abstract string ProjectPath { get; }
		public abstract bool IsExecutable { get; }
		/// <summary>
		/// The nullable return lets an implementation report that no id exists by returning null
		/// instead of a sentinel value.
		/// </summary>
		public abstract int? FindItemIdByRelativePath (string path);
		public abstract string GetFilePath (int itemId);

		public abstract MockingMode MockingMode { get; }
		public abstract string BuildConfiguration { get; }

		public abstract bool ShouldMockAssembly (string assemblyPath);

		#endregion

		#region Project content

		/// <summary>
		/// Each content-change event has its own generic argument type, which carries source items,
		/// references, SDK references or NuGet references.
		/// </summary>
		public abstract event EventHandler<HostEnumerationChangedEventArgs<IHostSourceItem>> SourceChanging;
		public abstract event EventHandler<HostEnumerationChangedEventArgs<IHostSourceItem>> SourceChanged;
		public abstract event EventHandler<HostItemChangesEventArgs<HostReferenceData>> ReferencesChanged;
		public abstract event EventHandler<HostEnumerationChangedEventArgs<IHostSdkReference>> SdkReferenceChanged;

		public abstract event EventHandler<EventArgs> ProjectConfigurationChanged;
		public abstract event EventHandler<HostItemChangeTypeEventArgs> TargetFileChanged;
		public abstract event EventHandler<EventArgs> ResourceIndexUpdate;
		public abstract event EventHandler<EventArgs> Disposing;
		public abstract event EventHandler<EventArgs> RootNamespaceChanged;
		public abstract event EventHandler<EventArgs> DesignTimeProjectConfigPathsAvailable;
		public abstract event EventHandler<HostItemChangesEventArgs<HostNuGetReferenceData>> NuGetReferencesChanged;

		public abstract string DefaultNamespaceName { get; }
		public abstract bool LanguageIsCaseInsensitive { get; }
		public abstract string CodeDocumentTypeIdentifier { get; }
		public abstract string DefaultLanguage { get; }

		public abstract bool IsLoaded { get; }
		public abstract bool IsBuildConfigurationSupported { get; }
		public abstract bool IsValid { get; }

		public abstract string BaseDirectory { get; }

		public abstract bool ShouldIsolateSurface { get; }
		public abstract ProtectionZone ProtectionZone { get; }
		public abstract ProjectLanguage ProjectLanguage { get; }
		public abstract IHostPlatform Platform { get; }
		public abstract HostReferenceAssemblyMode ReferenceAssemblyMode { get; }

		public abstract bool IsProjectFileDirty { get; }

		public abstract bool HasWinMDReferences (WinMDFilters filter);

		/// <summary>
		/// CreateSurfaceProcessInfo returns the SurfaceProcessInfo that CreateSurfaceProcessAsync
		/// takes as its first argument, so the info is built before the asynchronous call starts.
		/// The token lets a caller cancel that call.
		/// </summary>
		public abstract SurfaceProcessInfo CreateSurfaceProcessInfo (bool forcePlatformOnly);
		public abstract Task CreateSurfaceProcessAsync (SurfaceProcessInfo info, IPipeDataBridge dataBridge, CancellationToken cancelToken);

		public abstract string TargetAssemblyPath { get; }
		public abstract string TargetNativeImplementationPath { get; }

		#endregion

		#region Properties

		public abstract string PropertiesPath { get; }
		public abstract string FontTargetsFile { get; }
		public abstract string GetProperty (string propertyName);
		public abstract string GetAppManifestProperty (string propertyName);
		public abstract bool AddImport (string value);

		#endregion

		#region Items

		public abstract IEnumerable<IHostSourceItem> Items { get; }
		public abstract HostSourceItemData[] InitializationData { get; }
		public abstract IHostSourceItem FindItem (string path);
		public abstract IHostSourceItem GetItem (int itemId);
		public abstract IEnumerable<IHostSourceItem> AddItems (IEnumerable<HostDocumentCreationInfo> creationInfos);
		public abstract IEnumerable<IHostSourceItem> AddExistingItems (string targetFolder, IEnumerable<string> documentTypes);
		/// <summary>
		/// RemoveItems is overloaded to take either path strings or item ids. Both overloads take
		/// the same deleteFiles flag and return a bool.
		/// </summary>
		public abstract bool RemoveItems (string[] items, bool deleteFiles);
		public abstract bool RemoveItems (int[] itemIds, bool deleteFiles);

		public abstract IHostSourceItem StartupItem { get; }
		public abstract IHostSourceItem ManifestItem { get; }

		public abstract string TargetFolder { get; }
		public abstract string RelativeTargetFolder { get; }

		#endregion

		#region References

		public abstract HostReferenceData[] References { get; }
		public abstract bool EnsureReference (string simpleNameOrPath, bool includeDependencies);

		public abstract HostNuGetReferenceData[] NuGetReferences { get; }
		public abstract IEnumerable<IHostSdkReference> SdkReferences { get; }
		public abstract IHostSdkReference EnsureSdkReference (string sdkIdentity);
		/// <summary>
		/// packageVersionString defaults to null here and in NuGetReferenceExists, so callers may
		/// leave out the version. How a null version is handled is up to the subclass.
		/// </summary>
		public abstract bool EnsureNuGetReference (string packageId, string packageVersionString = null);
		public abstract bool NuGetReferenceExists (string nuGetIdentity, string packageVersionString = null);
		public abstract string GetBehaviorsSdkPath ();
		public abstract string[] GetExtensionSdkAssemblyPaths (string[] extensionSdkPaths);

		public abstract IEnumerable<IHostProject> ReferencedProjects { get; }
		public abstract bool IsProjectReferenced (IHostProject otherProject);
		public abstract bool EnsureProjectReferenced (IHostProject otherProject);

		#endregion

		#region Find items

		/// <summary>
		/// These search members take arrays of include and exclude patterns. Some return raw path
		/// strings and others return project item objects or item data.
		/// </summary>
		public abstract string[] FindMatchingItemPaths (string[] includedPatterns, string targetFolder);
		public abstract IEnumerable<IHostSourceItem> FindMatchingProjectItems (string[] includedPatterns, string[] excludedPatterns, string targetFolder);
		public abstract string[] FindMatchingItems (string[] includedPatterns, string[] excludedPatterns);
		public abstract IEnumerable<HostSourceItemData> FindMatchingItemsByBuildItemType (string[] includedPatterns);
		public abstract IEnumerable<IHostSourceItem> FindResourceFiles ();
		public abstract string[] FindMatchingItemsInDeployment (string[] includedPatterns, string[] excludedPatterns);
		/// <summary>
		/// The type argument fixes the return type of a lookup by name. What comes back for an
		/// unknown name is up to the implementation.
		/// </summary>
		public abstract T GetCapability<T> (string name);

		#endregion

		#region File system

		public abstract IHostSourceItem NewItemFromTemplate (string templateDefaultName, bool allowOverwrite, string desiredItemName, string desiredSubfolder);

		#endregion

		#region Xaml

		public abstract Uri MakeDesignTimeUri (Uri uri, string documentPath);
		public abstract string MakeResourceReference (string resourceReference, string referringDocumentPath);
		/// <summary>
		/// Array form of MakeResourceReference, where one referring document path applies to every
		/// reference passed in.
		/// </summary>
		public abstract string[] MakeResourceReferences (string[] resourceReferences, string referringDocumentPath);

		#endregion

		#region Language

		public abstract string MakeSafeIdentifier (string identifier);
		public abstract bool IsValidIdentifier (string identifier);

		#endregion

		#region Project Settings

		public abstract object GetProjectSetting (string settingName);
		public abstract void SetProjectSetting (string settingName, object value);
		/// <summary>
		/// Overloaded so that either a single setting or a dictionary of name/value pairs can be
		/// set in one call.
		/// </summary>
		public abstract void SetProjectSetting (IDictionary<string, object> values);
		public abstract void ClearProjectSetting (string settingName);

		#endregion

		#region Assembly paths

		public abstract IEnumerable<HostAssemblyPath> ResolveAssemblyPaths (IEnumerable<string> assemblySpecs);
		public abstract IEnumerable<HostAssemblyPath> ResolveRuntimeAssemblyPaths (IEnumerable<string> assemblySpecs);
		public abstract IHostSdkReference ResolveSdkReference (string sdkReference);
		public abstract IHostProject FindApplicationProject ();
		public abstract IHostSourceItem FindApplicationDocumentByBuildType ();
		public abstract IHostSourceItem FindDesignTimeResources ();
		/// <summary>
		/// waitForBuildComplete defaults to false when a caller omits it.
		/// </summary>
		public abstract string FindImplicitAssemblyReference (System.Reflection.AssemblyName assemblyName, bool waitForBuildComplete = false);
		public abstract string FindMscorlibPath ();

		#endregion

		#region Telemetry

		/// <summary>
		/// The telemetry counters are keyed by XAML file type, and the first counter is also keyed
		/// by file state.
		/// </summary>
		public abstract void IncrementInitialStateCount (XamlFileType fileType, XamlFileState fileState);
		public abstract void IncrementFormattedExceptionCount (XamlFileType fileType);

		#endregion

		#region Switchable contexts

		public abstract SwitchableContextData[] GetSwitchableContexts (string documentPath);
		public abstract SwitchableContextData GetActiveSwitchableContext (string documentPath);
		public abstract void SetActiveSwitchableContext (string documentPath, SwitchableContextData context);

		#endregion

		#region Package Dependencies

		public abstract PlatformIdentifier[] GetCompatiblePlatformIdentifiers ();
		public abstract IEnumerable<string> GetPackageRuntimeAssemblyPaths ();
		public abstract string[] GetDesignTimeProjectConfigPaths ();
		public abstract HostPackageDependency[] GetPackageDependencies (string architecture);

		#endregion

		#region Design-time resource support for Windows

		#region Marson Support
		/// <summary>
		/// This member and ResolveProjectItem identify the owning document by an integer id, unlike
		/// the path strings used in the Xaml region.
		/// </summary>
		public abstract string MakeRuntimeUri (
			int ownerDocumentId,
			Uri markupUri
			);

		/// <summary>
		/// Overloads the string-based MakeResourceReference with a project Guid and a document id.
		/// </summary>
		public abstract string MakeResourceReference (
			Guid projectGuid,
			int resourceDocumentId
			);

		/// <summary>
		/// modernResourceInfo and uriResolver default to null, so a caller can pass only the owner
		/// id and the URI.
		/// </summary>
		public abstract ResolveProjectItemResult ResolveProjectItem (
			int ownerDocumentId,
			Uri markupOrRuntimeUri,
			ModernResourceInfo modernResourceInfo = null,
			IModernUriResolver uriResolver = null
			);

		public abstract event EventHandler<HostProjectEventArgs> ActiveProjectContextChanged;

		public abstract bool IsActiveHeadForItem (IHostSourceItem item);

		#endregion
		#endregion

		/// <summary>
		/// Abstract, so the subclass owns all cleanup because the base class holds nothing to
		/// release.
		/// </summary>
		public abstract void Dispose ();
	}
}
