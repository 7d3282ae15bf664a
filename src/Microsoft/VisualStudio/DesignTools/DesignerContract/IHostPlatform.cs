/*
 * Gathers what a host platform supplies to the designer: evaluated build properties, SDK
 * references for a project, a runtime compatibility check, factories for isolation domains,
 * surface process startup and a URI resolver. Starting a surface process takes two calls that
 * share values: CreateSurfaceProcessInfo builds a SurfaceProcessInfo for an IHostProject, and
 * CreateSurfaceProcessAsync is then given that same project and info, plus an IPipeDataBridge and
 * a cancellation token. IsCompatibleRuntimePlatform answers with a bool and hands back its message
 * text through two out parameters, which the caller reads next to the result. CreateDomainFactory
 * takes an IIsolationTarget and a toolbox discovery flag.
 */
using Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation;
using Microsoft.VisualStudio.DesignTools.DesignerContract.UriResolver;
using Microsoft.VisualStudio.DesignTools.Utility.Feedback;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IHostPlatform
    {
        /// <summary>
        /// A property with no project argument, so through this contract its answer belongs to the
        /// platform rather than to one IHostProject.
        /// </summary>
        bool ShouldIsolateSurface { get; }

        /// <summary>
        /// Evaluate a property defined in Microsoft.VisualStudio.DesignTools.Design.targets.
        /// </summary>
        string GetEvaluatedProperty(string propertyName);

        /// <summary>
        /// Verifies that the project can be used at design-time. If the platform is supported
        /// at build-time, but some runtime conditions may not be compatible with the host
        /// platform (such as 64-bit assemblies for 32-bit platforms), those are checked
        /// here.
        /// </summary>
        /// <param name="errorSummary">Summary of the error to surface in the UX.</param>
        /// <param name="errorDetails">Detailed text to provide to the user in supplemental UX.</param>
        bool IsCompatibleRuntimePlatform(IHostProject hostProject, out string errorSummary, out string errorDetails);

        /// <summary>
        /// All applicable platform reference SDKs
        /// </summary>
        IEnumerable<IHostSdkReference> GetSdkReferences(IHostProject hostProject);

        /// <summary>
        /// Create an object that can create isolation domains for running application code.
        /// </summary>
        /// <param name="isolationTarget">The isolation boundary determines what type of host process is created.</param>
        /// <param name="toolboxDiscovery">True if toolbox discovery will take place.</param>
        /// <returns>A factory that can create domains.</returns>
        IIsolationDomainFactory CreateDomainFactory(IIsolationTarget isolationTarget, bool toolboxDiscovery);

        /// <summary>
        /// Creates an object that contains detailed information on the process that will
        /// be used to create and super the surface.
        /// </summary>
        /// <param name="forcePlatformOnly">Whether to always shadow-copy or not.</param>
        SurfaceProcessInfo CreateSurfaceProcessInfo(IHostProject hostProject, bool forcePlatformOnly);

        /// <summary>
        /// Creates and forgets a new surface process, using the data in the IHostProject,
        /// configured to get the data from the IPipeDataBridge.
        /// </summary>
        Task CreateSurfaceProcessAsync(IHostProject hostProject, SurfaceProcessInfo info, IPipeDataBridge dataBridge, CancellationToken cancelToken);

        /// <summary>
        /// Like ShouldIsolateSurface, it is read without naming a project.
        /// </summary>
        IModernUriResolver UriResolver { get; }
    }
}
