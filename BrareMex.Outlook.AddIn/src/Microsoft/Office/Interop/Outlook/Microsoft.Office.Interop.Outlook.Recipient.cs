/*
 * Declares the Outlook recipient members this add-in uses over COM: the address and display name,
 * the linked address entry, a property accessor, and resolution. Resolve performs the resolution
 * and reports success as a bool, while Resolved only reads the recipient's current state.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[Guid("00063045-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface Recipient
	{
		[DispId(12291)]
		string Address
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12291)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Both readable and writable, and an assigned AddressEntry is marshaled to Outlook as an
		/// interface pointer.
		/// </summary>
		[DispId(121)]
		AddressEntry AddressEntry
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(121)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(121)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		[DispId(12289)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12289)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(100)]
		bool Resolved
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(100)]
			get;
		}

		[DispId(113)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool Resolve();

		[DispId(64253)]
		PropertyAccessor PropertyAccessor
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(64253)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
