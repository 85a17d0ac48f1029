/*
 * Embedded Outlook address-entry collection type, identified by GUID; callers enumerate it, with
 * Item as its default member.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[DefaultMember("Item")]
	[Guid("0006304A-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface AddressEntries : IEnumerable
	{
	}
}
