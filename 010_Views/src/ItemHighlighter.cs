using System.Windows.Controls;
using Morph.CSContracts.Util;

/// <summary>
/// Points the user at one row of a list: read from its callers, which call it on the row that failed a check, just
/// before they show the error.
/// </summary>
internal static class ItemHighlighter
{
	/// <summary>
	/// Brings into view and focuses the control named <paramref name="controlName"/> in the row that the items control
	/// shows for <paramref name="item"/>; nothing happens when the row or the control is not there.
	/// </summary>
	public static void Highlight(ItemsControl itemsControl, object item, string controlName)
	{
		var control = WpfUtil.FindItemControl<Control>(itemsControl, item, controlName, true);
		control?.BringIntoView();
		control?.Focus();
	}
}
