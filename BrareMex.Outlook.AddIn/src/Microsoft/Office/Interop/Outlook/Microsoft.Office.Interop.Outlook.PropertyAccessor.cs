/*
 * Embedded Outlook PropertyAccessor type, matched by GUID, reduced to reading one property by
 * schema name through dispatch ID 64012.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[Guid("0006302D-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface PropertyAccessor
	{
		[DispId(64012)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		dynamic GetProperty([MarshalAs(UnmanagedType.BStr), In] string SchemaName);
	}
}
