/*
 * Exposes two members of an Outlook attachment over COM: its file name as a read-only BSTR, and
 * SaveAsFile, which writes the attachment to the given path.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[Guid("00063007-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface Attachment
	{
		[DispId(14084)]
		string FileName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(14084)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(104)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SaveAsFile([MarshalAs(UnmanagedType.BStr), In] string Path);
	}
}
