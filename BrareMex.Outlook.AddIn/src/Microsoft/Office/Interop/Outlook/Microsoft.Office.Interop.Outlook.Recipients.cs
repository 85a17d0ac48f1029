/*
 * Outlook's recipient collection, which C# can enumerate through IEnumerable, where ResolveAll
 * reports one bool for the whole collection rather than one per recipient.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[DefaultMember("Item")]
	[Guid("0006303B-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface Recipients : IEnumerable
	{
		[DispId(126)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool ResolveAll();
	}
}
