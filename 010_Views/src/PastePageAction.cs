using Morph.CSContracts.PdfReporting;

internal sealed class PastePageAction : ReportPageAction
{
	public PastePageAction(ReportPage reportPage, int insertIndex)
		: base(reportPage, insertIndex)
	{
	}

	/// <summary>
	/// The description includes the page name and the owning module name; Page.Report and its
	/// Module must be non-null.
	/// </summary>
	public override string Description => "ReportPageTreeViewItemDesc" + Page.Name + "ReportPageTreeViewItemDesc2" + Page.Report.Module.Name;
}
