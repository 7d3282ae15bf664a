/*
 * The programming language of a project.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public enum ProjectLanguage
    {
        Unknown,

        CSharp,

        VisualBasic,
    }
}
