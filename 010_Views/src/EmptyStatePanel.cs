using System.Windows.Controls;

/// <summary>
/// The panel the recent files page (Views/g1.xaml) places above its list as FileHeader. Nothing sets or reads it:
/// it shows whatever content it is given and stays empty otherwise. (Under the same name the Views files mean the
/// scroll host ControlFactory creates and the Editors pages a message block: those are other classes.)
/// </summary>
internal sealed class EmptyStatePanel : ContentControl
{
}
