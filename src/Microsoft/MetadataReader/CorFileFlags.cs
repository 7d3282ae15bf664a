//*****************************************************************************
// CorFileFlags.cs
//
// This file describes the different bit flags used in metadata
//*****************************************************************************
using System;

namespace Microsoft.MetadataReader {
	[Flags]
	internal  enum CorFileFlags
	{
		/// <summary>
		/// ContainsMetaData is zero, so no bit test can detect it. A value means it when the
		/// ContainsNoMetaData bit is clear.
		/// </summary>
		ContainsMetaData	    = 0x00000000,
		ContainsNoMetaData      = 0x00000001, 
	}

}
