/*
 * Shows a profile of one output column of a transformation in a single shared tool window that is
 * registered in AppContext. ShowForColumn either reopens the registered window through Reopen or
 * builds a new one. LoadColumns checks the inputs and shows either a status message or the column
 * picker and tabs. LoadProfile then asks the active view to load the column profile
 * asynchronously. UpdateActiveView picks that view from the selected tab and, on the first tab,
 * from the selector index. It cancels work on the old view and moves the changed handler to the
 * new one.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
	internal sealed partial class FilterProfileColumnWindow : Window
	{
		private Table table;
		private TransformationBase transformation;
		/// <summary>
		/// Panel that receives profile loads; it stays null until UpdateActiveView runs, and until
		/// then LoadProfile does nothing.
		/// </summary>
		private IProfileView activeView;
		private string columnName = string.Empty;

		public FilterProfileColumnWindow()
		{
			InitializeComponent();
			tabSelector.SetItems(new string[] {
				StringTable.Get(-891040454),
				StringTable.Get(-891040502),
				StringTable.Get(-891071205)
			});
		}


		public FilterProfileColumnWindow(Table table, TransformationBase transformation, string columnName) : this()
		{
			// Registering here lets ShowForColumn find this window and reuse it instead of
			// creating a second one; OnClosing clears the registration.
			AppContext.SetFilterProfileColumnWindow(this);
			LoadLocationAndSize();
			SetTable(table);
			SetTransformation(transformation);
			ColumnName = columnName;
			tabSelector.SetSelectedIndex(0);
			LoadColumns(GetTable(), GetTransformation(), ColumnName);
		}


		public Table GetTable()
		{
			return table;
		}


		public void SetTable(Table value)
		{
			table = value;
		}


		public TransformationBase GetTransformation()
		{
			return transformation;
		}


		public void SetTransformation(TransformationBase value)
		{
			transformation = value;
		}


		public string ColumnName
		{
			get
			{
				return columnName;
			}
			set
			{
				columnName = value;
			}
		}


		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Stops any pending asynchronous load of the active view before the window goes away,
			// and unregisters the window so the next ShowForColumn builds a new one.
			activeView?.CancelPending();
			AppContext.SetFilterProfileColumnWindow(null);
			base.OnClosing(e);
		}


		protected override void OnClosed(EventArgs e)
		{
			// Placement is saved once the window has closed and is restored in the constructor.
			SaveLocationAndSize();
			base.OnClosed(e);
		}


		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
			base.OnKeyDown(e);
		}


		public void LoadColumns(Table table, TransformationBase transformation, string columnName)
		{
			SetTable(table);
			SetTransformation(transformation);
			ColumnName = columnName;
			statusPanel.Text = string.Empty;
			// The checks run in order and only the first failing one sets the message; an empty
			// column name wins even when the transformation is also null. The null check must come
			// before the FirstOutput access below.
			if (string.IsNullOrEmpty(ColumnName))
			{
				statusPanel.Text = StringTable.Get(-891040481);
			}
			else if (GetTransformation() == null)
			{
				statusPanel.Text = StringTable.Get(-891040260);
			}
			else if (!MetaDataset.IsCalculated(GetTransformation().FirstOutput))
			{
				statusPanel.Text = StringTable.Get(-891040319);
			}
			// An empty status means all three checks passed, so GetTransformation() is non-null
			// here.
			if (string.IsNullOrEmpty(statusPanel.Text))
			{
				// The handler is detached while the combo box is filled so that Initialize cannot
				// trigger OnColumnSelectionChanged and a duplicate load; it is attached again
				// afterwards.
				columnComboBox.SelectionChanged -= OnColumnSelectionChanged;
				columnComboBox.Initialize(GetTransformation().FirstOutput.Dataset.FieldNames, columnName);
				columnComboBox.SelectionChanged += OnColumnSelectionChanged;
				WpfUtil.SetVisibility(false, new UIElement[] {
					statusPanel
				});
				WpfUtil.SetVisibility(true, new UIElement[] {
					messageTextBlock,
					columnComboBox,
					tabControl
				});
			}
			else
			{
				columnComboBox.Clear();
				WpfUtil.SetVisibility(true, new UIElement[] {
					statusPanel
				});
				WpfUtil.SetVisibility(false, new UIElement[] {
					messageTextBlock,
					columnComboBox,
					tabControl
				});
			}
			// Runs in both branches; LoadProfile itself returns early only when the transformation
			// is null.
			LoadProfile();
		}


		private void LoadProfile()
		{
			if (GetTransformation() == null)
			{
				return;
			}
			activeView?.LoadColumnProfileAsync(GetTable(), GetTransformation().FirstOutput, ColumnName);
		}


		public void Reopen(Table table, TransformationBase transformation, string columnName)
		{
			Show();
			SetTable(table);
			SetTransformation(transformation);
			ColumnName = columnName;
			LoadColumns(GetTable(), GetTransformation(), ColumnName);
		}


		private void UpdateActiveView()
		{
			// The old view's pending work is cancelled and its handler removed, so a change raised
			// by a view that is no longer shown cannot close this window.
			activeView?.CancelPending();
			if (activeView != null)
			{
				activeView.RemoveChangedHandler(OnViewCloseRequested);
			}
			// The first tab hosts three panels switched by tabSelector. For example, index 1 shows
			// only secondPanel and makes it active, and any index other than 0 or 1 selects
			// thirdPanel.
			if (tabControl.SelectedItem == firstTab)
			{
				WpfUtil.SetVisibility(tabSelector.GetSelectedIndex() == 0, new UIElement[] {
					firstPanel
				});
				WpfUtil.SetVisibility(tabSelector.GetSelectedIndex() == 1, new UIElement[] {
					secondPanel
				});
				WpfUtil.SetVisibility(tabSelector.GetSelectedIndex() == 2, new UIElement[] {
					thirdPanel
				});
				if (tabSelector.GetSelectedIndex() == 0)
				{
					activeView = firstPanel;
				}
				else if (tabSelector.GetSelectedIndex() == 1)
				{
					activeView = secondPanel;
				}
				else
				{
					activeView = thirdPanel;
				}
			}
			else if (tabControl.SelectedItem == secondTab)
			{
				activeView = secondTabPanel;
			}
			else if (tabControl.SelectedItem == thirdTab)
			{
				activeView = thirdTabPanel;
			}
			else if (tabControl.SelectedItem == fourthTab)
			{
				activeView = fourthTabPanel;
			}
			// If the selected item matches none of the tabs, activeView keeps its previous value
			// and the handler is added back to it.
			if (activeView != null)
			{
				activeView.AddChangedHandler(OnViewCloseRequested);
			}
			LoadProfile();
		}


		private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateActiveView();
		}


		private void OnProfileModeChanged(object sender, EventArgs e)
		{
			UpdateActiveView();
		}


		private void OnColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ColumnName = columnComboBox.SelectedValue;
			LoadProfile();
		}


		private void OnRefreshButtonClick(object sender, RoutedEventArgs e)
		{
			if (activeView == null)
			{
				return;
			}
			// Refresh needs a valid column selection and the view's CanClose agreement; each
			// failed check returns without refreshing.
			if (!columnComboBox.ValidateSelection(StringTable.Get(-891087486), null))
			{
				return;
			}
			if (!activeView.CanClose())
			{
				return;
			}
			activeView.Refresh();
		}


		private void OnViewCloseRequested(object sender, EventArgs e)
		{
			Close();
		}


		private void OnCloseButtonClick(object sender, RoutedEventArgs e)
		{
			Close();
		}


		private void LoadLocationAndSize()
		{
			ConnectorBindingHelper.RestorePlacement(this, AppContext.GetSettings().FilterProfileColumnWindowLocationAndSize, true);
		}


		private void SaveLocationAndSize()
		{
			ConnectorBindingHelper.SavePlacement(this, AppContext.GetSettings().FilterProfileColumnWindowLocationAndSize);
		}


		public static void ShowForColumn(Table table, TransformationBase transformation, string columnName)
		{
			if (AppContext.GetFilterProfileColumnWindow() != null)
			{
				// Reuse path: the existing window is shown again and reloaded with the new
				// arguments.
				AppContext.GetFilterProfileColumnWindow().Reopen(table, transformation, columnName);
				return;
			}
			var profileColumnWindow = new FilterProfileColumnWindow(table, transformation, columnName) {
				Owner = AppContext.GetMainWindow()
			};
			profileColumnWindow.Show();
		}


		public static void CloseSharedWindow()
		{
			if (AppContext.GetFilterProfileColumnWindow() != null)
			{
				// Close also clears the registration through OnClosing; the explicit reset follows
				// it.
				AppContext.GetFilterProfileColumnWindow().Close();
				AppContext.SetFilterProfileColumnWindow(null);
			}
		}
	}
}
