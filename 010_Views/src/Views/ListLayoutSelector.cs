using System.Windows.Controls;

namespace Views;

/// <summary>
/// The menu item of the analysis window that chooses the layout of its list; the window registers it with its command
/// group (ReportContainerEditor) and calls nothing else on it.
/// </summary>
internal sealed class ListLayoutSelector : MenuItem
{
}
