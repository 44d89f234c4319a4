/*
 * Warning variant of the runtime event panel: the base class handles all display, and this class
 * only supplies Warning.ico as its icon.
 */
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using System.Windows.Media;
using Views;

internal sealed class ProjectWarning : RuntimeEventPanelBase
{
    public ProjectWarning(Warning warning, ErrorDisplayTarget messagePublisherWindow, Project myProject, string techInfo)
        : base(warning, messagePublisherWindow, myProject, techInfo)
    {
    }

    protected override ImageSource GetIcon()
    {
        return ResourceLoader.GetImage("Warning.ico");
    }
}
