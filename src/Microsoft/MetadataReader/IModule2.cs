/*
 * Module queries: row counts per MetadataTable and AssemblyRef tokens turned into AssemblyName.
 */
using System.Reflection;

namespace Microsoft.MetadataReader
{
    internal interface IModule2
    {
        int RowCount(MetadataTable metadataTableIndex);

        AssemblyName GetAssemblyNameFromAssemblyRef(Token token);
    }
}
