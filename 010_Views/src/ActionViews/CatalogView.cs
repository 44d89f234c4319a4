/*
 * Shows catalog search results as a stack of CatalogResultGroup controls, one per directory.
 * SetResults stores a list and renders it at once, while Refresh re-renders the stored list;
 * SetViewMode only changes the filter and does not redraw by itself. Rendering filters results by
 * type, flattens their hits, caps them at 100 and groups them by directory id. Events from each
 * group are raised again as ItemSelected and DirectorySelected.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ActionViews
{
	internal sealed partial class CatalogView : UserControl
	{
		// Private Declarations
		private List<CatalogSearchResult> _results;
		private CatalogViewMode Mode;

		public CatalogView()
		{
			InitializeComponent();
			// The notice text is a format string whose placeholder gets 100, the same cap
			// DisplayResults applies, so the two numbers must change together.
			this.moreResultsNotice.Text = string.Format(this.moreResultsNotice.Text, 100);
			SetViewMode(CatalogViewMode.All);
		}

		private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
		{
			OnRefreshRequested(EventArgs.Empty);
		}

		public void Refresh()
		{
			DisplayResults(_results);
		}

		public void SetResults(List<CatalogSearchResult> captions)
		{
			_results = captions;
			DisplayResults(_results);
		}

		private void DisplayResults(List<CatalogSearchResult> captions)
		{
			// The panel is cleared first, so each call rebuilds it rather than appending to it.
			this.resultsPanel.Children.Clear();

			// This check reads the stored _results field, which both callers pass in as captions;
			// a null or empty list shows the all-hits-empty message and hides the over-limit
			// notice.
			if (CollectionUtil.IsListNullOrEmpty(_results))
			{
				var emptyMessage = ControlFactory.CreateHeaderTextBlock(ApplicationMessages.CatalogAllHitsEmpty, new Thickness(0, 10, 0, 10),
					HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
				this.resultsPanel.Children.Add(emptyMessage);
				WpfUtil.SetVisibility(false, this.moreResultsNotice);
				return;
			}

			var resultsByType = captions;
			// All, or any mode without a case, keeps the whole list; other modes keep only results
			// with a non-null ResultType that passes the type test, so results with a null type
			// appear only in All.
			switch (GetViewMode())
			{
				case CatalogViewMode.Datasets:
					var datasetsList = new List<CatalogSearchResult>();
					datasetsList.AddRange(captions.Where(v => v.ResultType != null && CatalogResultBase.IsDataset(v.ResultType.Value)));
					resultsByType = datasetsList;
					break;
				case CatalogViewMode.Files:
					var filesList = new List<CatalogSearchResult>();
					filesList.AddRange(captions.Where(v => v.ResultType != null && CatalogResultBase.IsFile(v.ResultType.Value)));
					resultsByType = filesList;
					break;
				case CatalogViewMode.Urls:
					var urlsList = new List<CatalogSearchResult>();
					urlsList.AddRange(captions.Where(v => v.ResultType != null && CatalogResultBase.IsUrl(v.ResultType.Value)));
					resultsByType = urlsList;
					break;
				case CatalogViewMode.Workflows:
					var workflowsList = new List<CatalogSearchResult>();
					workflowsList.AddRange(captions.Where(v => v.ResultType != null && CatalogResultBase.IsWorkflow(v.ResultType.Value)));
					resultsByType = workflowsList;
					break;
				case CatalogViewMode.Metrics:
					var metricsList = new List<CatalogSearchResult>();
					metricsList.AddRange(captions.Where(ce => ce.ResultType != null && CatalogResultBase.IsMetric(ce.ResultType.Value)));
					resultsByType = metricsList;
					break;
			}

			// Reached when the filter removed every result, so the type-specific empty message is
			// shown instead.
			if (CollectionUtil.IsListNullOrEmpty(resultsByType))
			{
				var emptyMessage = ControlFactory.CreateHeaderTextBlock(ApplicationMessages.CatalogPaticularHitsEmpty, new Thickness(0, 10, 0, 10),
					HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
				this.resultsPanel.Children.Add(emptyMessage);
				WpfUtil.SetVisibility(false, this.moreResultsNotice);
				return;
			}

			var items = new List<CatalogSearchHit>();
			foreach (var it in resultsByType)
			{
				items.AddRange(it.SearchHits);
			}

			// The cap counts hits, not results: results with 60, 50 and 10 hits give 120 items,
			// the first 100 are kept and the notice is shown, while exactly 100 hits are all shown
			// without it.
			if (items.Count > 100)
			{
				var itemsLimited = new List<CatalogSearchHit>();
				itemsLimited.AddRange(items.Take(100));
				items = itemsLimited;
				WpfUtil.SetVisibility(true, this.moreResultsNotice);
			}
			else
			{
				WpfUtil.SetVisibility(false, this.moreResultsNotice);
			}

			// GroupBy keeps the order in which each DirectoryId first appears, and each group
			// shows the path of its first hit.
			var groups = items.GroupBy(dc => dc.DirectoryId).ToList();
			foreach (var it in groups)
			{
				var ctrl = new CatalogResultGroup();
				ctrl.SetDirectoryId(it.Key);
				ctrl.SetDirectoryPath(it.First().DirectoryPath);
				ctrl.SetItems(it.ToList());
				this.resultsPanel.Children.Add(ctrl);
				ctrl.SelectionChanged += ctrl_SelectionChanged;
				ctrl.FolderRefreshClick += ctrl_FolderRefreshClick;
			}
		}

		public CatalogViewMode GetViewMode() => Mode;
		public void SetViewMode(CatalogViewMode mode) => Mode = mode;

		public event EventHandler RefreshRequested;

		public event ObjectEventHandler<CatalogItem> ItemSelected;

		public event ObjectEventHandler<Guid?> DirectorySelected;

		protected void OnRefreshRequested(EventArgs e)
		{
			RefreshRequested?.Invoke(this, e);
		}

		protected void OnItemSelected(ObjectEventArgs<CatalogItem> e)
		{
			ItemSelected?.Invoke(this, e);
		}

		protected void OnDirectorySelected(ObjectEventArgs<Guid?> e)
		{
			DirectorySelected?.Invoke(this, e);	
		}

		private void ctrl_SelectionChanged(object sender, ObjectEventArgs<CatalogItem> e)
		{
			OnItemSelected(e);
		}

		/// <summary>
		/// The group's event args are passed on unchanged as DirectorySelected.
		/// </summary>
		private void ctrl_FolderRefreshClick(object sender, ObjectEventArgs<Guid?> e)
		{
			OnDirectorySelected(e);
		}
	}
}
