/*
 * Reason codes; only Unknown = 0 is explicit, so the rest count up: UserRequested is 1,
 * MinSKDVersionTooLow is 9.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public enum HostPlatformOnlyReason : int
    {
        Unknown = 0,

        UserRequested,

        UnbuiltProject,

        StaleAssemblies,

        CouldNotParseRecipe,

        MissingAssemblies,

        UnsupportedArchitecture,

        EnvironmentVariable,

        UnsupportedTargetDeviceFamily,

        MinSKDVersionTooLow
    }
}
