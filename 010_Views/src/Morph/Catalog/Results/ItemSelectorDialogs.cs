/*
 * Two modal WPF dialogs, each opened through a static ShowDialog helper that sets its properties
 * before showing it and reads results back only when the dialog returns true. The first edits a
 * key/value pair and stores it through the shared memory provider under the selected space name,
 * as a text cell or a number cell depending on AllowTextValue. The second hands a Tableau item
 * selector driver and optional current state to a tree, loads it, and returns the chosen view item
 * or null.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.ItemSelector;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Catalog.Results
{
	internal partial class SharedMemoryKeyValueDialog : DialogWindowBase
	{
		public string Key
		{
			// Key is trimmed on read, so surrounding whitespace is never stored, while Value is
			// returned exactly as typed.
			get { return txtKey.Text.Trim(); }
			set { txtKey.Text = value; }
		}

		public string Value
		{
			get { return txtValue.Text; }
			set { txtValue.Text = value; }
		}

		/// <summary>
		/// Set only by ShowDialog; when true, the key box is disabled on load so an existing
		/// entry's key cannot be changed.
		/// </summary>
		public bool KeyExists { get; private set; }
		public bool AllowTextValue { get; private set; }

		public SharedMemoryKeyValueDialog()
		{
			InitializeComponent();
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			ResizeMode = ResizeMode.CanResizeWithGrip;
			SizeToContent = SizeToContent.Width;
		}

		protected override void OnActivated(EventArgs e)
		{
			txtKey.Focus();
			base.OnActivated(e);
		}

		private void window_Loaded(object sender, RoutedEventArgs e)
		{
			this.ApplyStyles<Button>(ResourceStrings.GetString(548643164), Array.Empty<string>());
			SetAvailabilityOfControls();
		}

		/// <summary>
		/// DialogResult is set only after validation and the store both succeed, so any failure
		/// leaves the dialog open for correction.
		/// </summary>
		private async void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (await RememberValue())
				DialogResult = true;
		}

		private async Task<bool> RememberValue()
		{
			try
			{
				if (!Validate())
					return false;
				// In numeric mode the text is converted to decimal; a conversion or store failure
				// lands in the catch below and is reported instead of closing.
				FSContracts.Cell value = AllowTextValue ? Cell.NewText(Value) : Cell.NewNumber(Convert.ToDecimal(Value));
				// The entry is stored under the selected space name, and Overwrite replaces
				// any value already held for this key.
				await SharedMemoryProvider.GetSharedMemory().Remember((FSharpOption<string>)ServerLinkManager.GetSelectedSpaceName(), Key, value, CSContracts.MutableStateProvider.OverwriteBehavior.Overwrite, System.Threading.CancellationToken.None);
				return true;
			}
			catch (Exception ex)
			{
				ReportError(ex, null);
				return false;
			}
		}

		private bool Validate()
		{
			if (!txtKey.ValidateInput(ResourceStrings.GetString(548552606), false, null, false))
				return false;
			if (!txtValue.ValidateInput(ResourceStrings.GetString(548549145), false, null, false))
				return false;
			if (!AllowTextValue)
			{
				// Numeric mode requires the value to parse with checkWhole set; otherwise focus
				// returns to the value box and an error is shown.
				if (!Morph.CSContracts.Util.NumberUtil.ParseTextToNumber(Value, checkWhole: true).HasValue)
				{
					txtValue.Focus();
					MessageDialogs.ShowError("Number044", this);
					return false;
				}
			}
			return true;
		}

		private void SetAvailabilityOfControls()
		{
			WpfUtil.EnableControls(!KeyExists, txtKey);
		}

		public static bool ShowDialog(ref string key, ref string value, bool keyExists, Window owner = null, bool allowTextValue = false)
		{
			// For a new key the passed-in value is discarded and the value box starts empty.
			SharedMemoryKeyValueDialog dialog = new SharedMemoryKeyValueDialog
			{
				Key = key,
				Value = (keyExists ? value : string.Empty),
				KeyExists = keyExists,
				AllowTextValue = allowTextValue,
				Owner = owner
			};
			bool result = dialog.ShowDialog().Value;
			// On cancel the ref arguments are left unchanged.
			if (result)
			{
				key = dialog.Key;
				value = dialog.Value;
			}
			return result;
		}
	}

	internal partial class TableauViewBrowserDialog : DialogWindowBase
	{
		public TableauItemSelectorDriver Driver { get; private set; }
		public TableauViewSelectorCurrentState AssetState { get; private set; }

		/// <summary>
		/// The selected view.
		/// </summary>
		public TableauItemSelectorDriver.ViewItem View { get; private set; }

		public TableauViewBrowserDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The driver and state must reach the tree before the root (null parent) is loaded, and
		/// preselection runs only when a current state was supplied.
		/// </summary>
		private async void window_Loaded(object sender, RoutedEventArgs e)
		{
			tvwItems.SetDriver(Driver);
			tvwItems.SetCurrentState(AssetState);
			await tvwItems.LoadChildrenAsync(null, null);
			if (AssetState != null)
			{
				await tvwItems.SelectCurrentViewAsync();
			}
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			ResizeMode = ResizeMode.CanResizeWithGrip;
			SizeToContent = SizeToContent.Manual;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Stops any tree loading still in progress before the window closes.
			tvwItems.CancelLoading();
			base.OnClosing(e);
		}

		private void tvwItems_ItemDoubleClick(object sender, Morph.CSContracts.ObjectEventArgs e)
		{
			// Only a view item accepts on double-click; other node types are ignored.
			if (e.Object is TableauItemSelectorDriver.ViewItem)
			{
				Accept();
			}
		}

		private void tvwItems_OperationException(object sender, ExceptionEventArgs2 e)
		{
			// With no current state the quoted view name is empty.
			lblError.Text = "The selected Tableau Server cannot be accessed. Please check that you can de facto access the Tableau View '" + StringUtil.InDoubleQuotes(AssetState?.View.Name ?? string.Empty) + "'.";
			WpfUtil.SetVisibility(true, lblError);
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			Accept();
		}

		private void Accept()
		{
			// Refuses to close without a selected view, showing an error instead.
			if (tvwItems.View == null)
			{
				MessageDialogs.ShowError("View.Validate020", this);
				return;
			}
			View = tvwItems.View;
			DialogResult = true;
		}

		public static TableauItemSelectorDriver.ViewItem ShowDialog(TableauViewSelectorCurrentState assetState, TableauItemSelectorDriver driver, Window owner)
		{
			TableauViewBrowserDialog dialog = new TableauViewBrowserDialog
			{
				AssetState = assetState,
				Driver = driver,
				Owner = owner
			};
			if (dialog.ShowDialog().Value)
			{
				return dialog.View;
			}
			// Null means the user cancelled.
			return null;
		}
	}
}
