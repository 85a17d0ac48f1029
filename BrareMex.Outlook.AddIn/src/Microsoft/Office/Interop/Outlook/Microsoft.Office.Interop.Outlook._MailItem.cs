/*
 * Declares the mail-item members this add-in reaches through COM: the address lines, subject,
 * deferred delivery time and read state as properties, the attachment and recipient collections, a
 * property accessor, and the Display, Save and Send actions. Strings are marshaled as BSTRs and
 * objects as interface pointers. The Guid and TypeIdentifier attributes let the runtime treat this
 * interface as Outlook's own mail-item type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[Guid("00063034-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface _MailItem
	{
		[DispId(63509)]
		Attachments Attachments
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(63509)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(61470)]
		string EntryID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(61470)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(55)]
		string Subject
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(55)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(55)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(61468)]
		bool UnRead
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(61468)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(61468)]
			[param: In]
			set;
		}

		/// <summary>
		/// Modal is an optional VARIANT, and when a C# caller omits it, Type.Missing is passed
		/// instead.
		/// </summary>
		[DispId(61606)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Display([In][Optional][MarshalAs(UnmanagedType.Struct)] object Modal);

		[DispId(61512)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Save();

		[DispId(3586)]
		string BCC
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3586)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3586)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(3587)]
		string CC
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3587)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3587)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(15)]
		DateTime DeferredDeliveryTime
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(15)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(15)]
			[param: In]
			set;
		}

		[DispId(63508)]
		Recipients Recipients
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(63508)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// To, CC and BCC read and write the address lines as single BSTR strings, whereas
		/// Recipients returns them as a collection of Recipient objects.
		/// </summary>
		[DispId(3588)]
		string To
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3588)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3588)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Send takes no arguments and returns nothing, so any failure shows up as a COM exception
		/// rather than as a return value.
		/// </summary>
		[DispId(61557)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Send();

		/// <summary>
		/// Uses the same DispId, 64253, as the PropertyAccessor getters on AddressEntry and
		/// Recipient, each of which declares its own getter returning an interface pointer.
		/// </summary>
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
