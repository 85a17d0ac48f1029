/*
 * Handler signature for an item's before-check-names event, with Cancel passed by reference in and
 * out, so a value the handler sets goes back to Outlook.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_BeforeCheckNamesEventHandler")]
	public delegate void ItemEvents_10_BeforeCheckNamesEventHandler([In][Out] ref bool Cancel);
}
