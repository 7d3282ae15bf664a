/*
 * Serializable, immutable set of XAML editor indentation settings that the constructor sets once
 * and that are exposed through IXamlEditorOptions.
 */
using System;
using Microsoft.VisualStudio.DesignTools.Utility;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract
{
    [Serializable]
    public class EditorOptions : IXamlEditorOptions
    {
		/// <summary>
		/// Gets a value indicating whether the Xaml editor should insert tab characters when the tab key is pressed.
		/// </summary>
		public bool InsertTabs { get; }

		/// <summary>
		/// Gets the number of spaces the editor will use when indenting markup.
		/// </summary>
		/// <remarks>
		/// This value will only be used if IXamlEditorOptions.InsertTabs is false.
		/// </remarks>
		public int IndentSize { get; }

		/// <summary>
		/// Gets the number of spaces a tab in the Xaml editor should be represented with.
		/// </summary>
		public int TabSize { get; }

		/// <summary>
		/// Stores the values without range checks, so zero or negative sizes pass through. For
		/// example, (false, 4, 4) means indent with four spaces.
		/// </summary>
		public EditorOptions(bool insertTabs, int indentSize, int tabSize)
		{
			InsertTabs = insertTabs;
			IndentSize = indentSize;
			TabSize = tabSize;
		}
    }
}
