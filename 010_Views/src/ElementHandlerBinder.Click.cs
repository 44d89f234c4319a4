using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

/// <summary>
/// The command group of one element and its shortcut that the workflow editor registers for its open button (a
/// split button, Views.ContextMenuHost): a click on the button's main part runs the command, as a click on a
/// button of any other command group does.
/// </summary>
internal sealed partial class ElementHandlerBinder
{
	public ElementHandlerBinder(string name, UIElement element, KeyGesture keyGesture)
		: base(name, new List<UIElement> { element }, new List<KeyGesture> { keyGesture })
	{
	}

	private void OnControlClicked(object sender, RoutedEventArgs e)
	{
		OnActionRequested(sender, e);
	}
}
