using Morph.CSContracts.Localization;

namespace Views;

/// <summary>
/// Title and short help text for the action that shows the clipboard string.
/// </summary>
internal sealed class ActionHelpInfo : ReportPanelBase
{
    /// <summary>
    /// Gets the title property
    /// </summary>
    public override string Title => Localizer.Localize("With copied string");

    /// <summary>
    /// Gets the hint
    /// </summary>
    public override string MiniHelp => Localizer.Localize("The string in the clipboard is to be shown");
}
