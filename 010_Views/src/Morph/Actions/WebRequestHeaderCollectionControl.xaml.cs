/*
 * A WPF control that edits a WebRequestHeaderCollection bound to ctlItems, where each row has a
 * header text box and a TypedValueEditor. Once the item container generator has built the rows,
 * each row's editor is set up in one of two modes based on AllowColumns: translation-only with the
 * first input dataset, or column mode with ColumnNames. Adding, removing, editing in a dialog,
 * reordering and in-row edits all raise PropertyChanged, and adding or removing also resizes
 * Container. Setting Items or ColumnNames resets ItemsSource, which rebuilds the rows and so sets
 * up every editor again. Validate checks each row in order, then looks for duplicate header names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ChartEditor.Views;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Morph.Actions
{
	internal partial class WebRequestHeaderCollectionControl : UserControl
	{
		/// <summary>
		/// Column names given to each row's value editor in column mode. Setting them through
		/// ColumnNames rebuilds the rows.
		/// </summary>
		private IEnumerable<string> _columnNames;

		public WebRequestHeaderCollectionControl()
		{
			InitializeComponent();

			// Row controls exist only after containers are generated, so editor setup waits for
			// the status change. Collection changes keep the reorder button state current.
			ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
			((System.Collections.Specialized.INotifyCollectionChanged) ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
		}

		public ActionContainer Container { get; set; }

		public bool AllowColumns { get; set; }



		/// <summary>
		/// Runs on every generator status change but acts only at ContainersGenerated. It sets up
		/// every row again, not only new ones.
		/// </summary>
		private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			if (ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				foreach (WebRequestHeader item in ctlItems.Items)
				{
					// Finds the row's value editor by its template name for this item.
					var ctlHeader = WpfUtil.FindItemControl<TypedValueEditor>(ctlItems, item, "ctlValue", true);
					ctlHeader.SetContainer(Container.GetEditorContainer());
					if (AllowColumns == false)
					{
						ctlHeader.Mode_TranslationOnly();
						ctlHeader.SetFirstDatasetHeader(Container?.Action?.FirstInput);
					}
					else
					{
						ctlHeader.Mode_WithColumns();
						ctlHeader.LabelText = Localize("Hea&der:");
						ctlHeader.SetColumnNames(ColumnNames);
					}
				}
			}
		}

		/// <summary>
		/// Only Add and Remove are handled. The Items setter updates availability itself when
		/// ItemsSource is replaced.
		/// </summary>
		private void ctlItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				SetAvailabilityOfControls();
			}
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			// The new header starts with no name, so Validate rejects it until one is entered.
			Items.Add(new WebRequestHeader());
			Container.Resize();
			OnPropertyChanged(EventArgs.Empty);
		}

		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			// Each row's button carries its WebRequestHeader in Tag.
			var item = (WebRequestHeader) ((Controls.ImageButton) sender).Tag;
			// The dialog writes into item only after its own validation passes on OK. The row's
			// text box and editor are then refreshed explicitly so they show the new name and
			// value.
			if (WebRequestHeaderDialog.ShowDialog(item, AllowColumns, ColumnNames, metaDataset: Container?.Action?.FirstInput, owner: Window.GetWindow(this)))
			{
				var ctl = WpfUtil.FindItemControl<HeaderTextBox>(ctlItems, item, "txtHeader", true);
				ctl.Text = item.Header;
				var ctlValue = WpfUtil.FindItemControl<TypedValueEditor>(ctlItems, item, "ctlValue", true);
				ctlValue.SetComboBoxText();
				OnPropertyChanged(EventArgs.Empty);
			}
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			var btn = (Controls.ImageButton) sender;
			Items.Remove((WebRequestHeader) btn.Tag);
			Container.Resize();
			OnPropertyChanged(EventArgs.Empty);
		}

		private void btnReorder_Click(object sender, RoutedEventArgs e)
		{
			// Only a confirmed reorder raises PropertyChanged.
			if (ListReorderDialog<WebRequestHeader>.ShowDialog(Items,
				headerText: Localize("To change the parameter ordering use drag &&\ndrop or the &Up and &Down buttons 🠙 🠛"),
				columnHeaderName: "Header",
				owner: Window.GetWindow(this)))
			{
				OnPropertyChanged(EventArgs.Empty);
			}
		}

		private void ctlValue_TypeOrValueChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(EventArgs.Empty);
		}

		private void txtHeader_TextChanged(object sender, TextChangedEventArgs e)
		{
			OnPropertyChanged(EventArgs.Empty);
		}



		/// <summary>
		/// Stops at the first failing row. A blank or whitespace name selects that row's text box
		/// and shows a message. A value without HasValue is passed to the row editor's own
		/// Validate. beforeMessageCallback runs before any message is shown.
		/// </summary>
		public bool Validate(Action beforeMessageCallback = null)
		{
			foreach (var item in Items)
			{
				if (String.IsNullOrWhiteSpace(item.Header))
				{
					if (beforeMessageCallback != null)
						beforeMessageCallback();
					WpfFocusUtil.SelectItemControl(ctlItems, item, "txtHeader");
					MessageDialog.Show(Localize("Headers can't be empty"), this);
					return false;
				}
				else
					if (!item.Value.HasValue)
				{
					var ctlValue = WpfUtil.FindItemControl<TypedValueEditor>(ctlItems, item, "ctlValue", true);
					if (!ctlValue.Validate(Localize("HTTP header values can't be empty"), beforeMessageCallback))
						return false;
				}
			}

			// Names are compared through HeadersInLowerCase, so "Accept" and "accept" count as the
			// same header. The lambda maps a repeated name to its first row's text box so the
			// report can point at it.
			if (!Items.HeadersInLowerCase.AreElementsVisuallyUnigue(h => GetFirstHeaderNameControl(h), Localize("There are headers defined more than once:"), "HTTP"))
				return false;

			return true;
		}

		private Control GetFirstHeaderNameControl(string header)
		{
			// Names arrive lowercased, so the match ignores case in order to find the row as
			// typed.
			var item = Items.FirstOrDefault(d => string.Equals(d.Header, header, StringComparison.OrdinalIgnoreCase));
			return WpfUtil.FindItemControl<HeaderTextBox>(ctlItems, item, "txtHeader");
		}

		private void SetAvailabilityOfControls()
		{
			// Reordering needs at least two rows. With 0 or 1 rows the button is disabled.
			btnReorder.IsEnabled = ctlItems.Items.Count > 1;
		}



		public WebRequestHeaderCollection Items
		{
			get { return (WebRequestHeaderCollection) ctlItems.ItemsSource; }
			set
			{
				// Clearing first makes the control drop and regenerate all containers, even when
				// the same collection is assigned again. This triggers the editor setup in
				// StatusChanged.
				ctlItems.ItemsSource = null;
				ctlItems.ItemsSource = value;
				SetAvailabilityOfControls();
			}
		}



		public IEnumerable<string> ColumnNames
		{
			get { return _columnNames; }
			set
			{
				_columnNames = value;
				// Reassigning the same collection rebuilds the rows so every editor receives the
				// new column names.
				var ds = Items;
				ctlItems.ItemsSource = null;
				ctlItems.ItemsSource = ds;
			}
		}



		#region Events

		/// <summary>
		/// Raised after any change the user makes to the headers or their order.
		/// </summary>
		public event EventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(EventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		#endregion




		#region Localization

		private string Localize(string str)
		{
			return Localizer.Localize(this, str);
		}

		#endregion
	}
}
