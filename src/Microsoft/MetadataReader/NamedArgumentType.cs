/*
 * Marks a named attribute argument as targeting a field or property.
 */
namespace Microsoft.MetadataReader
{
    internal enum NamedArgumentType
    {
        Field = 0,
        Property = 1,
    }
}
