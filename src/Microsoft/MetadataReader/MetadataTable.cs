/*
 * Metadata table numbers as defined by ECMA-335, passed to IModule2.RowCount; gaps such as 0x03
 * and 0x05 are tables not listed here.
 */
namespace Microsoft.MetadataReader
{
    internal enum MetadataTable
    {
        Module = 0x00,
        TypeRef = 0x01,
        TypeDef = 0x02,
        FieldDef = 0x04,
        MethodDef = 0x06,
        ParamDef = 0x08,
        InterfaceImpl = 0x09,
        MemberRef = 0x0a,
        CustomAttribute = 0x0c,
        Permission = 0x0e,
        /// <summary>
        /// Table 0x11 is the standalone signature table.
        /// </summary>
        Signature = 0x11,
        Event = 0x14,
        Property = 0x17,
        ModuleRef = 0x1a,
        TypeSpec = 0x1b,
        Assembly = 0x20,
        AssemblyRef = 0x23,
        File = 0x26,
        ExportedType = 0x27,
        ManifestResource = 0x28,
        GenericPar = 0x2a,
        MethodSpec = 0x2b
    };
}
