using System.Windows.Controls;

/// <summary>
/// The base of the small composed controls of the launcher pages (App.StatusIconLabel, App/LineExpander.xaml): a
/// user control whose page gives its content.
/// </summary>
internal class ComponentControlBase : UserControl
{
}
