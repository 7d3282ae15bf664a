//*****************************************************************************
// CorCallingConvention.cs
//
// This file describes the signature format.
//*****************************************************************************
namespace Microsoft.MetadataReader {
	/// <summary>
	/// The low four bits, selected by Mask, hold one calling kind. HasThis, ExplicitThis and
	/// Generic are separate bits added to it, so 0x25 is HasThis with VarArg.
	/// </summary>
	internal enum CorCallingConvention
	{
		Default			= 0x0,
		VarArg			= 0x5,
		Field			= 0x6,
		LocalSig		= 0x7,
		Property		= 0x8,
		Unmanaged		= 0x9,
		GenericInst		= 0xa,
		NativeVarArg	= 0xb,	// Used ONLY for P/Invoke call signatures.
		Mask			= 0x0F,	
		HasThis			= 0x20,
		ExplicitThis	= 0x40,
		Generic			= 0x10,	
	}
}
