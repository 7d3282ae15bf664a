/*
 * The mode in which a XAML file was opened for authoring.
 */
namespace Microsoft.VisualStudio.DesignTools.Utility.Feedback
{
    public enum AuthoringMode
    {
        Unknown,

        Code,

        Design,
    }
}
