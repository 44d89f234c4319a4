using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Catalog;
using Morph.HomeScreen;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed class CatalogResultsPanel : UserControl, System.Windows.Markup.IComponentConnector
{
	private System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchResult> results;

	private CatalogViewMode viewMode;

	internal IconLabel ModeButton;

	internal StackPanel ResultsStack;

	internal ImageTextPanel LimitNotice;

	private bool contentLoaded;

	public CatalogResultsPanel()
	{
		InitializeComponent();
		LimitNotice.Text = System.String.Format(LimitNotice.Text, 100);
		SetViewMode(CatalogViewMode.All);
	}

	private void dje_zH2XHY7UC7E5JYL2_ejd(object sender, RoutedEventArgs e)
	{
		OnRefreshRequested(System.EventArgs.Empty);
	}

	public void Reload()
	{
		ShowResults(results);
	}

	public void SetResults(System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchResult> newResults)
	{
		results = newResults;
		ShowResults(results);
	}

	private void ShowResults(System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchResult> source)
	{
		ResultsStack.Children.Clear();
		WpfUtil.SetVisibility(false, LimitNotice);
		if (CollectionUtil.IsListNullOrEmpty(results))
		{
			ResultsStack.Children.Add(global::ControlFactory.CreateTextBlock(ResourceStrings.ResolveString(548657177), new System.Windows.Thickness(0, 10, 0, 10), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, true, false, false, null, null));
			return;
		}
		System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchResult> filteredList = source;
		CatalogViewMode catalogViewMode = GetViewMode();
		switch (catalogViewMode)
		{
		case CatalogViewMode.Datasets:
			filteredList = source.Where((Morph.CSContracts.Catalog.CatalogSearchResult v) => v.ResultType.HasValue && Morph.CSContracts.Catalog.Results.CatalogResultBase.IsDataset(v.ResultType.Value)).ToList();
			break;
		case CatalogViewMode.Files:
			filteredList = source.Where((Morph.CSContracts.Catalog.CatalogSearchResult v) => v.ResultType.HasValue && Morph.CSContracts.Catalog.Results.CatalogResultBase.IsFile(v.ResultType.Value)).ToList();
			break;
		case CatalogViewMode.Urls:
			filteredList = source.Where((Morph.CSContracts.Catalog.CatalogSearchResult v) => v.ResultType.HasValue && Morph.CSContracts.Catalog.Results.CatalogResultBase.IsUrl(v.ResultType.Value)).ToList();
			break;
		case CatalogViewMode.Workflows:
			filteredList = source.Where((Morph.CSContracts.Catalog.CatalogSearchResult v) => v.ResultType.HasValue && Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(v.ResultType.Value)).ToList();
			break;
		case CatalogViewMode.Metrics:
			filteredList = source.Where((Morph.CSContracts.Catalog.CatalogSearchResult v) => v.ResultType.HasValue && Morph.CSContracts.Catalog.Results.CatalogResultBase.IsMetric(v.ResultType.Value)).ToList();
			break;
		}
		if (CollectionUtil.IsListNullOrEmpty(filteredList))
		{
			ResultsStack.Children.Add(global::ControlFactory.CreateTextBlock(ResourceStrings.ResolveString(548549710), new System.Windows.Thickness(0, 10, 0, 10), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, true, false, false, null, null));
			return;
		}
		System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchHit> list = new System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchHit>();
		foreach (Morph.CSContracts.Catalog.CatalogSearchResult result in filteredList)
		{
			list.AddRange(result.SearchHits);
		}
		if (list.Count > 100)
		{
			list = list.Take(100).ToList();
			WpfUtil.SetVisibility(true, LimitNotice);
		}
		else
		{
			WpfUtil.SetVisibility(false, LimitNotice);
		}
		System.Collections.Generic.IEnumerable<System.Linq.IGrouping<System.Nullable<System.Guid>, Morph.CSContracts.Catalog.CatalogSearchHit>> groups = list.GroupBy((Morph.CSContracts.Catalog.CatalogSearchHit v) => v.DirectoryId);
		foreach (System.Linq.IGrouping<System.Nullable<System.Guid>, Morph.CSContracts.Catalog.CatalogSearchHit> group in groups)
		{
			CatalogItemPicker picker = new CatalogItemPicker();
			picker.SetLinkTag(group.Key);
			picker.SetLinkText(group.First().DirectoryPath);
			picker.SetItems(group.ToList());
			ResultsStack.Children.Add(picker);
			picker.AddCatalogItemListener(HandleCatalogItemSelected);
			picker.AddGuidListener(HandleDirectorySelected);
		}
	}

	public CatalogViewMode GetViewMode()
	{
		return viewMode;
	}

	public void SetViewMode(CatalogViewMode mode)
	{
		viewMode = mode;
	}

	public event System.EventHandler RefreshRequested;

	public event ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> CatalogItemSelected;

	public event ObjectEventHandler<System.Nullable<System.Guid>> DirectorySelected;

	protected void OnRefreshRequested(System.EventArgs e)
	{
		RefreshRequested?.Invoke(this, e);
	}

	protected void OnCatalogItemSelected(ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> e)
	{
		CatalogItemSelected?.Invoke(this, e);
	}

	protected void OnDirectorySelected(ObjectEventArgs<System.Nullable<System.Guid>> e)
	{
		DirectorySelected?.Invoke(this, e);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	public void InitializeComponent()
	{
		if (contentLoaded)
		{
			return;
		}
		contentLoaded = true;
		System.Uri resourceLocator = new System.Uri(ResourceStrings.ResolveString(548549639), System.UriKind.Relative);
		System.Windows.Application.LoadComponent(this, resourceLocator);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
	{
		return System.Delegate.CreateDelegate(delegateType, this, handler);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
			ModeButton = (IconLabel)target;
			break;
		case 2:
			ResultsStack = (StackPanel)target;
			break;
		case 3:
			LimitNotice = (ImageTextPanel)target;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}

	private void HandleCatalogItemSelected(object sender, ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> e)
	{
		OnCatalogItemSelected(e);
	}

	private void HandleDirectorySelected(object sender, ObjectEventArgs<System.Nullable<System.Guid>> e)
	{
		OnDirectorySelected(e);
	}
}
