/*
 * Shows one report page in a tab whose content is a new designer control. The constructor stores
 * the page, takes the tab title from the page name, applies the header template and focus style,
 * and then hands the page to the designer. RefreshAsync awaits the designer's own refresh.
 */
using Morph.CSContracts.PdfReporting;
using Morph.Controls.TabControlEx;
using Morph.PdfReporting;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

internal sealed class ReportTab : TabItemEx {
	public ReportDesignerControl GetDesigner() {
		return designer;
	}
	private void SetDesigner(ReportDesignerControl b) {
		designer = b;
	}

	public ReportPage GetPage() {
		return page;
	}
	private void SetPage(ReportPage b) {
		page = b;
	}

	public async Task RefreshAsync() {
		await GetDesigner().Refresh();
	}

	public ReportTab(ReportPage reportPage, ContextMenu contMenu) {
		this.SetDesigner(new ReportDesignerControl());
		base.Content = this.GetDesigner();

		this.SetPage(reportPage);
		this.Title = reportPage.Name;
		this.HeaderContextMenu = contMenu;

		// FindResource throws if either resource key cannot be found from this element.
		base.Template = (ControlTemplate)this.FindResource("CenterHeader");
		base.Focusable = true;
		base.FocusVisualStyle = (Style)this.FindResource("TabItemKeyboardFocus");
		this.MaxTitleLength = 100;

		GetDesigner().Initialize(reportPage);
	}

	private ReportDesignerControl designer; // Wrapper
	private ReportPage page; // Page
}
