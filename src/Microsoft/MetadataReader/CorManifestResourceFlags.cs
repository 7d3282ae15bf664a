//*****************************************************************************
// CorManifestResourceFlags.cs
//
// This file describes the different bit flags used in metadata
//*****************************************************************************
using System;

namespace Microsoft.MetadataReader {
	[Flags]
	internal enum CorManifestResourceFlags
	{
		/// <summary>
		/// Mask the flags with mrVisibilityMask, then compare the result with mrPublic or
		/// mrPrivate. For example 0x0001 masks to public.
		/// </summary>
		mrVisibilityMask  	    = 0x0007,
		mrPublic				= 0x0001,
		mrPrivate				= 0x0002,
	}
}
