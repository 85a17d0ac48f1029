/*
 * Selected Outlook items, which can be enumerated or indexed with a VARIANT index, and each item
 * comes back as an untyped IDispatch object for callers to cast.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[Guid("00063087-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface Selection : IEnumerable
	{
		[DispId(0)]
		object this[[MarshalAs(UnmanagedType.Struct), In] object Index]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}
	}
}
