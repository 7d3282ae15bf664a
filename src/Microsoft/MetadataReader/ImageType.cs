/*
 * ushort values matching the PE optional header magic for PE32 and PE32+.
 */
namespace Microsoft.MetadataReader
{
    internal enum ImageType : ushort
    {
        Pe32bit = 0x10b,
        Pe64bit = 0x20b
    }
}
