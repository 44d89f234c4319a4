/*
 * Undoable record of a report object moved from one page to another, optionally onto a page
 * created for the move.
 */
using Morph.CSContracts.PdfReporting;

internal sealed class ReportObjectMove : WorkAreaAction
{
	private readonly ReportObject _ReportObject;
	private readonly ReportPage _SourcePage;
	private readonly ReportPage _TargetPage;
	private readonly bool _TargetPageCreated;

	public ReportObjectMove(ReportObject reportObject, ReportPage sourcePage, ReportPage targetPage, bool targetPageCreated)
	{
		_ReportObject = reportObject;
		_SourcePage = sourcePage;
		_TargetPage = targetPage;
		_TargetPageCreated = targetPageCreated;
	}

	public override void Undo()
	{
		// Both directions first select the report's module and switch to extensions mode before
		// touching the report tab control.
		GetModuleBar().SelectModule(_TargetPage.Report.Module);
		GetAppControl().SwitchToExtensionsMode();
		GetWorkArea().ReportTabControl.MoveObjectBetweenPages(_ReportObject, _SourcePage);
		// The page created for the move is removed only after the object has been moved back off
		// it.
		if (_TargetPageCreated)
		{
			GetWorkArea().ReportTabControl.RemovePage(_TargetPage);
		}
	}

	public override void Restore()
	{
		GetModuleBar().SelectModule(_TargetPage.Report.Module);
		GetAppControl().SwitchToExtensionsMode();
		// A created target page is inserted again, at index -1, before the object is moved onto
		// it.
		if (_TargetPageCreated)
		{
			GetWorkArea().ReportTabControl.InsertPage(_TargetPage, -1);
		}
		GetWorkArea().ReportTabControl.MoveObjectBetweenPages(_ReportObject, _TargetPage);
	}

	public override string Description
	{
		get
		{
			return ResourceStrings.ResolveString(548437300) + _SourcePage.Name
				+ ResourceStrings.ResolveString(548437200) + _TargetPage.Name;
		}
	}
}
