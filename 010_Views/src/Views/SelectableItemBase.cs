using System.Windows.Controls;

/// <summary>
/// Base of the item views a picker list shows (ServerLinkItemView); each item keeps its own
/// selection state and look.
/// </summary>
internal class SelectableItemBase : UserControl
{
}
