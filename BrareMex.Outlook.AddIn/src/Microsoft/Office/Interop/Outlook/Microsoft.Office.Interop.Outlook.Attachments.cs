/*
 * Outlook's attachment collection, which C# can enumerate through IEnumerable, with Add attaching
 * a new item and returning it as an Attachment.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[DefaultMember("Item")]
	[Guid("0006303C-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface Attachments : IEnumerable
	{
		/// <summary>
		/// Only Source is required, and Type, Position and DisplayName are optional VARIANTs that
		/// C# callers may omit.
		/// </summary>
		[DispId(101)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Attachment Add([MarshalAs(UnmanagedType.Struct), In] object Source, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Type, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Position, [In][Optional][MarshalAs(UnmanagedType.Struct)] object DisplayName);
	}
}
