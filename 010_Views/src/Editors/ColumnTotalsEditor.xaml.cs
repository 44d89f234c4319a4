using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;

namespace Editors
{
	internal sealed class ColumnTotalsEditor : UserControl, IComponentConnector
	{
		private ColumnTotalCollection columnTotals;

		private bool isRefreshing;

		private EventHandler valueChanged;

		private ItemsControl itemsControl;

		private bool contentLoaded;

		public event EventHandler ValueChanged
		{
			add
			{
				EventHandler eventHandler = valueChanged;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					var value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref valueChanged, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = valueChanged;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					var value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref valueChanged, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
		}

		public ColumnTotalsEditor()
		{
			InitializeComponent();
			itemsControl.ItemContainerGenerator.StatusChanged += delegate
			{
				if (itemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
				{
					RefreshCheckStates();
				}
			};
		}

		public ColumnTotalCollection GetColumnTotals()
		{
			return columnTotals;
		}

		private void SetColumnTotals(ColumnTotalCollection totals)
		{
			columnTotals = totals;
		}

		public void Load(IList<string> columnNames, ColumnTotalCollection totals)
		{
			SetColumnTotals(totals);
			itemsControl.ItemsSource = columnNames;
		}

		private void OnAggregationChanged(object sender, EventArgs args)
		{
			CategoryTabStrip tabStrip = (CategoryTabStrip)sender;
			string text = (string)tabStrip.Tag;
			Aggregation aggregation = (Aggregation)tabStrip.GetSelectedValue();
			ColumnTotal columnTotal = ((XmlPersistableKeyedCollection<string, ColumnTotal>)(object)GetColumnTotals()).FindByKey(text);
			if (columnTotal == null)
			{
				if (aggregation != Aggregation.None)
				{
					((System.Collections.ObjectModel.Collection<ColumnTotal>)GetColumnTotals()).Add(new ColumnTotal(text, aggregation));
				}
			}
			else if (aggregation == Aggregation.None)
			{
				((System.Collections.ObjectModel.Collection<ColumnTotal>)GetColumnTotals()).Remove(columnTotal);
			}
			else
			{
				columnTotal.Aggregation = aggregation;
			}
			if (!isRefreshing)
			{
				RaiseValueChanged(EventArgs.Empty);
			}
		}

		public void RefreshCheckStates()
		{
			if (itemsControl.ItemsSource == null)
			{
				return;
			}
			VirtualizingStackPanel virtualizingStackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(itemsControl);
			if (virtualizingStackPanel == null)
			{
				return;
			}
			isRefreshing = true;
			foreach (ContentPresenter contentPresenter in virtualizingStackPanel.Children)
			{
				string s = WpfUtil.FindFirstVisualChild<TextBlock>(contentPresenter).Text;
				CategoryTabStrip tabStrip = WpfUtil.FindFirstVisualChild<CategoryTabStrip>(contentPresenter);
				if (tabStrip.GetItemCount() == 0)
				{
					tabStrip.AddItem(StringTable.Get(1647170969), null, default(double?), default(double?), Aggregation.None);
					tabStrip.AddItem(StringTable.Get(1647254929), null, default(double?), default(double?), Aggregation.GrandTotal);
					tabStrip.AddItem(StringTable.Get(1647309768), null, default(double?), default(double?), Aggregation.Total);
				}
				ColumnTotal columnTotal = ((XmlPersistableKeyedCollection<string, ColumnTotal>)(object)GetColumnTotals()).FindByKey(s);
				if (columnTotal != null)
				{
					tabStrip.SetSelectedValue(columnTotal.Aggregation);
				}
				else
				{
					tabStrip.SetSelectedValue(Aggregation.None);
				}
			}
			isRefreshing = false;
		}

		public void ClearAggregations()
		{
			foreach (ColumnTotal item in (System.Collections.ObjectModel.Collection<ColumnTotal>)(object)GetColumnTotals())
			{
				item.Aggregation = Aggregation.None;
			}
			RefreshCheckStates();
		}

		protected void RaiseValueChanged(EventArgs e)
		{
			EventHandler eventHandler = valueChanged;
			if (eventHandler != null)
			{
				eventHandler.Invoke(this, e);
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!contentLoaded)
			{
				contentLoaded = true;
				Uri resourceLocater = new Uri(StringTable.Get(1647170985), UriKind.Relative);
				Application.LoadComponent(this, resourceLocater);
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
				itemsControl = (ItemsControl)target;
				return;
			}
			contentLoaded = true;
		}
	}
}
