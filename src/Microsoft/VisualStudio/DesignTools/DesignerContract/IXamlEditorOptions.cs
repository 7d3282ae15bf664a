/*
 * The XAML editor's indentation settings.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    public interface IXamlEditorOptions
    {
        bool InsertTabs { get; }

        int IndentSize { get; }

        int TabSize { get; }
    }
}
