/*
 * Fills a category panel and a series panel from a chart editor's chart and turns user actions on
 * them into calls on that editor or its controller. BindModel must run first, because nearly every
 * handler reaches the editor through GetModel, GetController or GetChart, and those return null
 * until a model is set. BindModel registers InteractionChanged with the controller, so the
 * controller's changes come back to update the panels. Context-menu and focus handlers act on the
 * object that ejk or eji yields from each panel. Two events, objectCanceled and changed, use
 * compare-and-swap add and remove methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;

namespace Editors
{
	internal sealed partial class ChartFieldsPanel : UserControl
	{
		/// <summary>
		/// Null until BindModel; GetController and GetChart then return null, and most callers use
		/// their result without a check.
		/// </summary>
		ChartEditorControl model;
		/// <summary>
		/// Backing delegate for the add and remove methods below; null means no subscribers.
		/// </summary>
		private CancelObjectEventHandler objectCanceled;
		private EventHandler changed;

		public ChartFieldsPanel()
		{
			InitializeComponent();
		}

		public ChartEditorControl GetModel()
		{
			return model;
		}

		void SetModel(ChartEditorControl editor)
		{
			model = editor;
		}

		ChartController GetController()
		{
			return GetModel() != null ? GetModel().GetController() : null;
		}

		ChartCore GetChart()
		{
			return GetModel() != null ? GetModel().GetChart() : null;
		}


		/// <summary>
		/// The model is stored first because GetController reads it; the panels get the editor
		/// before RebuildPanels fills them from the chart.
		/// </summary>
		public void BindModel(ChartEditorControl editor)
		{
			SetModel(editor);
			GetController().faa(new EventHandler(InteractionChanged));
			CategoryPanel.ejd(editor);
			SeriesPanel.ejd(editor);
			RebuildPanels();
		}


		/// <summary>
		/// Categories with a null or empty ColumnName are skipped, while every series is added.
		/// FindResource throws if either context-menu key is missing.
		/// </summary>
		public void RebuildPanels()
		{
			CategoryPanel.ejf();
			foreach (var category in GetChart().Categories)
			{
				if (!String.IsNullOrEmpty(category.ColumnName))
				{
					// DisplayName fills both text arguments here, whereas series pass DisplayName
					// and ToString(); only category entries get the dataset field names and the
					// itemSelected handler.
					CategoryPanel.eje(category.DisplayName, category.DisplayName, null, category, category.IsMissing, (ContextMenu)this.FindResource("categoriesContextMenu"), category.ColumnNames, FieldNames()).fmh(new EventHandler(itemSelected));
				};
			};
			SeriesPanel.ejf();
			foreach (var seri in GetChart().Series)
			{
				((PanelBase)SeriesPanel).eje(seri.DisplayName, seri.ToString(), seri.Color, seri, seri.IsMissing, (ContextMenu)this.FindResource("seriesContextMenu"), null, null);
			};
		}

		/// <summary>
		/// Returns null, not an empty sequence, when the model has no dataset.
		/// </summary>
		IEnumerable<string> FieldNames()
		{
			IEnumerable<string> fieldNames = null;
			if (GetModel().GetDataset() != null)
			{
				fieldNames = GetModel().GetDataset().FieldNames;
			};
			return fieldNames;
		}

		/// <summary>
		/// With fields {"A","B"}, "C" is unknown and "A" is not; with no dataset, no name counts as
		/// unknown.
		/// </summary>
		bool IsUnknownField(string name)
		{
			return FieldNames() != null && !(FieldNames().Contains(name));
		}


		/// <summary>
		/// The cast means this handler expects only the ColumnEntry objects wired in RebuildPanels.
		/// </summary>
		private void itemSelected(object sender, EventArgs e)
		{
			ColumnEntry item = (ColumnEntry)sender;
			GetModel().SelectCategoryColumn(item.fmf());
		}


		/// <summary>
		/// A Category result goes to the category panel and a Series to the series panel; anything
		/// else, null included, runs ejg on both. ezq is called again for each test.
		/// </summary>
		void InteractionChanged(object sender, EventArgs e)
		{
			if (GetController().ezq() is Category)
			{
				CategoryPanel.ejl(GetController().ezq());
			}
			else if (GetController().ezq() is Series)
			{
				SeriesPanel.ejl(GetController().ezq());
			}
			else {
				CategoryPanel.ejg();
				SeriesPanel.ejg();
			};
		}

		/// <summary>
		/// Both Selected handlers only re-raise the same args through OnObjectCanceled.
		/// </summary>
		private void categories_Selected(object sender, CancelObjectEventArgs e)
		{
			OnObjectCanceled(e);
		}
		/// <summary>
		/// Sends the Tag of the eji item, or null when there is none, to ezr, then runs ejg on the
		/// other panel; series_LostFocus mirrors this.
		/// </summary>
		private void categories_LostFocus(object sender, EventArgs e)
		{
			GetController().ezr((CategoryPanel.eji() != null ? CategoryPanel.eji().Tag : null));
			SeriesPanel.ejg();
		}
		private void series_Selected(object sender, CancelObjectEventArgs e)
		{
			OnObjectCanceled(e);
		}
		private void series_LostFocus(object sender, EventArgs e)
		{
			GetController().ezr((SeriesPanel.eji() != null ? SeriesPanel.eji().Tag : null));
			CategoryPanel.ejg();
		}


		/// <summary>
		/// Checks the one item matching the series' Style and unchecks the other three; with no
		/// selection the marks stay as they were.
		/// </summary>
		private void menuSeriesStyle_ContextMenuOpening(object sender, RoutedEventArgs e)
		{
			ContextMenu seriesMenu = (ContextMenu)sender;
			Series selectedSeries = (Series)SeriesPanel.ejk();
			if (selectedSeries != null)
			{
			    ((MenuItem)(LogicalTreeHelper.FindLogicalNode(seriesMenu, "menuItemSeriesPoint"))).IsChecked = (selectedSeries.Style == SeriesStyle.Point);
			    ((MenuItem)(LogicalTreeHelper.FindLogicalNode(seriesMenu, "menuItemSeriesLine"))).IsChecked = (selectedSeries.Style == SeriesStyle.Line);
			    ((MenuItem)(LogicalTreeHelper.FindLogicalNode(seriesMenu, "menuItemSeriesArea"))).IsChecked = (selectedSeries.Style == SeriesStyle.Area);
			    ((MenuItem)(LogicalTreeHelper.FindLogicalNode(seriesMenu, "menuItemSeriesBar"))).IsChecked = (selectedSeries.Style == SeriesStyle.Bar);
			};
		}
		/// <summary>
		/// A null result from ejk is passed on as a null series.
		/// </summary>
		private void menuItemSeriesLegendAsc_Click(object sender, RoutedEventArgs e)
		{
			GetModel().SortBySeries((Series)SeriesPanel.ejk(), SortOrder.Ascending);
		}
		private void menuItemSeriesLegendDesc_Click(object sender, RoutedEventArgs e)
		{
			GetModel().SortBySeries((Series)SeriesPanel.ejk(), SortOrder.Descending);
		}


		private void menuItemSeriesStylePoint_Click(object sender, RoutedEventArgs e)
		{
			GetModel().SetSeriesStyle((Series)SeriesPanel.ejk(), SeriesStyle.Point);
		}
		private void menuItemSeriesStyleLine_Click(object sender, RoutedEventArgs e)
		{
			GetModel().SetSeriesStyle((Series)SeriesPanel.ejk(), SeriesStyle.Line);
		}
		private void menuItemSeriesStyleArea_Click(object sender, RoutedEventArgs e)
		{
			GetModel().SetSeriesStyle((Series)SeriesPanel.ejk(), SeriesStyle.Area);
		}
		private void menuItemSeriesStyleBar_Click(object sender, RoutedEventArgs e)
		{
			GetModel().SetSeriesStyle((Series)SeriesPanel.ejk(), SeriesStyle.Bar);
		}


		private void menuItemSeriesHide_Click(object sender, RoutedEventArgs e)
		{
			// Removes the series selected in the series panel.
			GetModel().RemoveSeries((Series)SeriesPanel.ejk());
		}
		/// <summary>
		/// The color item is visible only with multiple categories, and only then gets a header
		/// built from the current category column.
		/// </summary>
		private void menuSeriesItemColor_Click(object sender, RoutedEventArgs e)
		{
			MenuItem colorMenu = (MenuItem)LogicalTreeHelper.FindLogicalNode((ContextMenu)sender, "menuItemSeriesColor");
			WpfUtil.SetVisibility(GetModel().HasMultipleCategories(), colorMenu);
			if (GetModel().HasMultipleCategories())
			{
				colorMenu.Header = "Color: " + ContractsUtil.ColumnName(GetChart().Category.ColumnName);
			};
		}
		private void menuItemCategorySolid_Click(object sender, RoutedEventArgs e)
		{
			GetModel().ClearCategories();
		}
		private void menuItemCategoryRemove_Click(object sender, RoutedEventArgs e)
		{
			GetModel().RemoveSelectedCategory();
		}
		private void menuItemCategoryAsc_Click(object sender, RoutedEventArgs e)
		{
			GetModel().SetCategorySortOrder(SortOrder.Ascending);
		}
		private void menuItemCategoryDesc_Click(object sender, RoutedEventArgs e)
		{
			GetModel().SetCategorySortOrder(SortOrder.Descending);
		}
		/// <summary>
		/// Both ShowColumn handlers cast the panel selection, so a selection of another type throws
		/// InvalidCastException and none throws NullReferenceException.
		/// </summary>
		private void menuItemCategoryShowColumn_Click(object sender, RoutedEventArgs e)
		{
			AppHost.hdw().ToolWindowManager.lod(((Category)CategoryPanel.ejk()).ColumnName);
		}
		private void menuItemSeriesShowColumn_Click(object sender, RoutedEventArgs e)
		{
			AppHost.hdw().ToolWindowManager.lod(((Series)SeriesPanel.ejk()).ColumnName);
		}


		/// <summary>
		/// Builds the combined delegate from the value read, and CompareExchange stores it only if
		/// the field still holds that value; otherwise it retries with the newer one, so concurrent
		/// subscriptions are not lost.
		/// </summary>
		public void AddObjectCanceled(CancelObjectEventHandler value)
		{
			CancelObjectEventHandler current;
			CancelObjectEventHandler previous;
			CancelObjectEventHandler combined;
			current = objectCanceled;
			do
			{
				previous = current;
				combined = (CancelObjectEventHandler)System.Delegate.Combine(previous, value);
				current = System.Threading.Interlocked.CompareExchange(ref this.objectCanceled, combined, previous);
			} while ((current != previous));
		}

		/// <summary>
		/// Same retry loop; removing a handler that is absent leaves the list as it was, and
		/// removing the last one leaves null.
		/// </summary>
		public void RemoveObjectCanceled(CancelObjectEventHandler value)
		{
			CancelObjectEventHandler current;
			CancelObjectEventHandler previous;
			CancelObjectEventHandler reduced;
			current = objectCanceled;
			do
			{
				previous = current;
				reduced = (CancelObjectEventHandler)System.Delegate.Remove(previous, value);
				current = System.Threading.Interlocked.CompareExchange(ref this.objectCanceled, reduced, previous);
			} while ((current != previous));
		}
		/// <summary>
		/// Same compare-and-swap pattern for changed.
		/// </summary>
		public void AddChanged(EventHandler value)
		{
			EventHandler current;
			EventHandler previous;
			EventHandler combined;
			current = changed;
			do
			{
				previous = current;
				combined = (EventHandler)System.Delegate.Combine(previous, value);
				current = System.Threading.Interlocked.CompareExchange(ref this.changed, combined, previous);
			} while ((current != previous));
		}

		public void RemoveChanged(EventHandler value)
		{
			EventHandler current;
			EventHandler previous;
			EventHandler reduced;
			current = changed;
			do
			{
				previous = current;
				reduced = (EventHandler)System.Delegate.Remove(previous, value);
				current = System.Threading.Interlocked.CompareExchange(ref this.changed, reduced, previous);
			} while ((current != previous));
		}


		/// <summary>
		/// The local copy keeps a concurrent removal of the last handler from nulling the delegate
		/// between check and call.
		/// </summary>
		protected void OnObjectCanceled(CancelObjectEventArgs e)
		{
			CancelObjectEventHandler handler = this.objectCanceled;
			handler?.Invoke(this, e);
		}
		protected void OnChanged(EventArgs e)
		{
			EventHandler handler = this.changed;
			handler?.Invoke(this, e);
		}

		protected void OnChanged()
		{
			OnChanged(System.EventArgs.Empty);
		}
	}
}
