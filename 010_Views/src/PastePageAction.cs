/*
 * Report-page action that adds only a description, joining localized text, the page name and its
 * report's module name.
 */
using Morph.CSContracts.Localization;
using Morph.CSContracts.PdfReporting;

internal sealed class PastePageAction : ReportPageAction
{
	public PastePageAction(ReportPage reportPage, int insertIndex)
		: base(reportPage, insertIndex)
	{
	}

	public override string Description => Localizer.Localize("ReportPageTreeViewItemDesc") + Page.Name + Localizer.Localize("ReportPageTreeViewItemDesc2") + Page.Report.Module.Name;
}
