/*
 * Declares the parts of Outlook's COM address-entry type that this add-in calls, each member going
 * through COM interop to Outlook. Strings are marshaled as BSTRs and returned objects as interface
 * pointers. The Guid and TypeIdentifier attributes let the runtime treat this interface as
 * equivalent to Outlook's own type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[Guid("0006304B-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface AddressEntry
	{
		[DispId(12291)]
		string Address
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12291)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12291)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Read-only, and the value is an OlDisplayType member, so a distribution list reads as
		/// olDistList, which is 1.
		/// </summary>
		[DispId(14592)]
		OlDisplayType DisplayType
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(14592)]
			get;
		}

		[DispId(772)]
		AddressEntries Members
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(772)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(12289)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12289)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12289)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(12290)]
		string Type
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12290)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12290)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Both arguments are optional VARIANTs marshaled as Struct, so C# callers may leave either
		/// out and Type.Missing is passed in its place.
		/// </summary>
		[DispId(768)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Update([In][Optional][MarshalAs(UnmanagedType.Struct)] object MakePermanent, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Refresh);

		[DispId(64241)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ExchangeUser GetExchangeUser();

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
