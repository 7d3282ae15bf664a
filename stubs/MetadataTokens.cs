/*
 * Stand-in for the metadata reader library's Token and CorElementType, which can't be had here.
 * Token is a metadata token (table in the high byte, row in the low three bytes); the element
 * types are the signature element types of ECMA-335 II.23.1.16.
 */
namespace Microsoft.MetadataReader
{
    public struct Token
    {
        public Token(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public int Index => Value & 0x00FFFFFF;

        public override string ToString() => Value.ToString("X8");
    }

    public enum CorElementType : byte
    {
        End = 0x00, Void = 0x01, Bool = 0x02, Char = 0x03, SByte = 0x04, Byte = 0x05, Short = 0x06,
        UShort = 0x07, Int = 0x08, UInt = 0x09, Long = 0x0A, ULong = 0x0B, Float = 0x0C, Double = 0x0D,
        String = 0x0E, Pointer = 0x0F, Byref = 0x10, ValueType = 0x11, Class = 0x12, GenericVar = 0x13,
        Array = 0x14, GenericInstantiation = 0x15, TypedByRef = 0x16, IntPtr = 0x18, UIntPtr = 0x19,
        FnPtr = 0x1B, Object = 0x1C, SzArray = 0x1D, GenericMethodVar = 0x1E, CModReqd = 0x1F,
        CModOpt = 0x20, Internal = 0x21, Max = 0x22, Modifier = 0x40, Sentinel = 0x41, Pinned = 0x45
    }
}
