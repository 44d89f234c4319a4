using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
	/// <summary>
	/// A control that allows users to select an asset - which can either be a path, a parameter or a column.
	/// The user can select the type of the asset on the right.
	/// On the left there is either a textbox, if the "Path" option is selected, a parameter combo box, if the "Parameter"
	/// option is selected, or a column combo box, if the "Column" option is selected.
	/// </summary>
	internal sealed class CatalogAssetEditor : UserControl
	{
		private string _PathText;
		private static string _ParameterText;
		private static string _ColumnText;
		private static readonly string _PathText_Input = Localizer.Localize("Path");
		private static readonly string _PathText_Directory = Localizer.Localize("Directory");

		/// <summary>
		/// Binds two-way by default, so changes made through the control flow back to the bound
		/// source.
		/// </summary>
		public static readonly DependencyProperty AssetProperty = DependencyProperty.Register(nameof(Asset), typeof(CatalogAssetDefinition), typeof(CatalogAssetEditor),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAssetDependencyPropertyChanged));

		private readonly SelectionOptionControl _TypeSelector;
		private readonly ActionTextBox _PathTextbox;
		private readonly ParameterComboBox _ParameterSelector;
		private readonly MissableItemComboBox _ColumnSelector;

		private IEnumerable<string> _ColumnNames;
		private CatalogAssetDefinition _Asset;
		private CancellationTokenSource _AutocompleteCancellationSource;
		private Guid _AutocompleteAssetId;

		private bool _IsPrefferdInputOutputFolder = false;

		/// <summary>
		/// Is raised when the catalog item of the asset has been resolved.
		/// </summary>
		public event EventHandler ItemResolved;
		/// <summary>
		/// Is raised when the value of the asset (<see cref="Asset"/> property) was changed by user interaction
		/// with the controls.
		/// </summary>
		public event EventHandler ValueChanged;
		/// <summary>
		/// Is raised when object changed its layout type, i.e. path\parameter\column.
		/// </summary>
		public event EventHandler TypeChanged;

		/// <summary>
		/// Determines if asset has a Directory type
		/// </summary>
		public bool IsExternalSource
		{
			get { return _IsPrefferdInputOutputFolder; }
			set 
			{ 
				_IsPrefferdInputOutputFolder = value; 

				if (_IsPrefferdInputOutputFolder)
				{
					_PathTextbox.ConfigureSyncAction(ResourceLoader.GetImage("CatalogBrowse"), "Select directory", BrowseDirectory);
					// The current _PathText is passed before it is replaced, and it must be
					// replaced, because OnSelectedOptionChanged compares the selected text with
					// _PathText.
					_TypeSelector.ContainsOption(_PathText, _PathText_Directory);					
					_PathText = _PathText_Directory;					
				}
				else
				{
					_PathTextbox.ConfigureSyncAction(ResourceLoader.GetImage("CatalogBrowse"), "Select from catalog", OpenCatalogPicker);
					_TypeSelector.ContainsOption(_PathText, _PathText_Input);
					_PathText = _PathText_Input;
				}

				// The offered name for a new parameter follows the mode.
				_ParameterSelector.NewParameterName = _IsPrefferdInputOutputFolder ? "New directory parameter" : "New input parameter";
			}
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public CatalogAssetEditor()
		{
			// All three inputs share cell 0,0; only the one matching the asset type is made
			// visible.
			Grid layout = new Grid();
			WpfUtil.AddGridColumns(layout, new GridLength(1d, GridUnitType.Star), GridLength.Auto);

			_TypeSelector = new SelectionOptionControl() { Width = 24d, Height = 24d, ToolTip = Localizer.Localize("TypeOfAutomationAsset") };
			_TypeSelector.SelectionChanged += OnSelectedOptionChanged;
			WpfUtil.AddToGrid(_TypeSelector, layout, 1, 0, 1, 1);

			_PathTextbox = ControlFactory.CreateActionTextBox(null, null, 24d, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, true);
			_PathTextbox.ConfigureSyncAction(ResourceLoader.GetImage("CatalogBrowse"), "Select from catalog", OpenCatalogPicker);
			WpfUtil.AddToGrid(_PathTextbox, layout, 0, 0, 1, 1);

			_ParameterSelector = new ParameterComboBox() { Height = 24d };
			_ParameterSelector.SelectionChanged += OnParameterSelected;
			WpfUtil.AddToGrid(_ParameterSelector, layout, 0, 0, 1, 1);

			_ColumnSelector = new MissableItemComboBox() { Height = 24d };
			_ColumnSelector.SelectionChanged += OnColumnSelectionChanged;
			WpfUtil.AddToGrid(_ColumnSelector, layout, 0, 0, 1, 1);

			IsExternalSource = false;
			Content = layout;

			_PathText = Localizer.Localize("Path");
			_ParameterText = Localizer.Localize("Parameter");
			_ColumnText = Localizer.Localize("Column");

			// The order Path, Parameter, Column must match the argument order used with
			// HelperUtil.Choose in UpdateTypeSelection.
			_TypeSelector.ItemsText = $"{_PathText},{_ParameterText},{_ColumnText}";
		}

		/// <summary>
		/// Gets or sets the name offered for a new parameter in the parameter drop down.
		/// </summary>
		public string NewParameterName
		{
			get { return _ParameterSelector.NewParameterName; }
			set { _ParameterSelector.NewParameterName = value; }
		}

		/// <summary>
		/// Determines whether folders can be picked from the catalog.
		/// </summary>
		public bool AllowFolderSelection
		{
			get { return _IsForInputOutputPath; }
			set { _IsForInputOutputPath = value; }
		}

		private bool _IsForInputOutputPath = true;

		/// <summary>
		/// Causes this <see cref="CatalogAssetEditor"/> to check if the value selected is valid or not.
		/// </summary>
		public bool ValidateInput(string fieldName, Action setFocusFunction)
		{
			// No asset is never valid; a root directory is valid with an empty path.
			if (_Asset == null)
				return false;

			if (_Asset.Type == CatalogAssetDefinitionType.Path)
				return _Asset.IsRootDirectory || ValidationHelper.ValidateTextBox(_PathTextbox, fieldName, false, setFocusFunction, false);
			else if (_Asset.Type == CatalogAssetDefinitionType.Parameter)
				return _ParameterSelector.ValidateRequired("Parameter", setFocusFunction);
			else
				return _ColumnSelector.ValidateRequired("Column", setFocusFunction);
		}

		/// <summary>
		/// Causes this control to receive focus based on the asset selection
		/// </summary>
		public void FocusInput()
		{
			if (_Asset == null)
				return;

			if (_Asset.Type == CatalogAssetDefinitionType.Path)
				_PathTextbox.Focus();
			else if (_Asset.Type == CatalogAssetDefinitionType.Parameter)
				_ParameterSelector.Focus();
			else
				_ColumnSelector.Focus();
		}

		/// <summary>
		/// Enables or disables the picker button based on the <paramref name="enabled"/> parameter
		/// </summary>
		public void SetPickerEnabled(bool enabled)
		{
			_PathTextbox.SetActionEnabled(enabled);
		}

		/// <summary>
		/// Assigns the <paramref name="value"/> to the <see cref="Asset"/> property and then assigns
		/// the <paramref name="knownColumns"/> to the control.
		/// </summary>
		public void BindAsset(CatalogAssetDefinition value, MetaDataset knownColumns)
		{
			Asset = value;
			LoadKnownColumns(knownColumns);
		}

		/// <summary>
		/// Sets the columns to select from - <paramref name="knownColumns"/>
		/// </summary>
		public void LoadKnownColumns(MetaDataset knownColumns)
		{
			// Requires a bound asset. The current column name is passed so a column missing from
			// the dataset stays selectable.
			_ColumnNames = MetaDataset.GetKnownColumnNames(knownColumns, _Asset.Type == CatalogAssetDefinitionType.Column ? _Asset.ColumnName : null);
			UpdateColumnSelectorItemsSource();
		}

		/// <summary>
		/// Cancels the pending lookup of the catalog item, if any.
		/// </summary>
		public void CancelPendingLoad()
		{
			_AutocompleteCancellationSource?.Cancel();
		}

		#region Event Handling

		private string OpenCatalogPicker(string assetPath)
		{
			// Stop the background lookup so it cannot replace the path the user is about to pick.
			CancelPendingLoad();

			CatalogItem item = CatalogPickerDialog.ShowPickerWithOptions(_Asset.Path, false, AllowFolderSelection, Window.GetWindow(this));
			if (item != null)
			{
				_Asset.ItemId = item.Id;
				_Asset.Path = item.FullPath;
				_Asset.ResultType = item.ResultType;
				RaiseDefinitionChanged(EventArgs.Empty);
				return _Asset.Path;
			}

			return null;
		}

		private string BrowseDirectory(string assetPath)
		{
			// Stop the background lookup so it cannot replace the directory the user is about to
			// pick.
			CancelPendingLoad();

			Tuple<string, object> result = FileBrowserHelper.BrowseForDirectoryWithResult(_Asset.Path, Window.GetWindow(this));
			if (result != null)
			{
				// A catalog hit takes the item's id and path; only a CatalogItem carries a result
				// type, other items clear it.
				if (result.Item2 is CatalogItemBase hit)
				{
					_Asset.ItemId = hit.Id;
					_Asset.Path = hit.FullPath;
					_Asset.ResultType = hit is CatalogItem profileItem ? profileItem.ResultType : null;
					_Asset.IsRootDirectory = false;
				}
				else if (result.Item1 == "Root")
				{
					// The root has no path and no item id; IsRootDirectory alone marks it, and
					// ValidateInput accepts it without path text.
					_Asset.Path = string.Empty;
					_Asset.ItemId = Guid.Empty;
					_Asset.IsRootDirectory = true;
				}

				RaiseDefinitionChanged(EventArgs.Empty);
				return _Asset.Path;
			}

			return null;
		}

		private async void LoadCatalogItem()
		{
			// if we already have resolved this itemId then we don't need to do anything
			if (!_Asset.ItemId.HasValue || _AutocompleteAssetId == _Asset.ItemId.Value)
				return;

			// The method is async void, so every exception is caught here; a failed lookup leaves
			// the path text as it was.
			try
			{
				// Cancel any earlier lookup first, so a slower, stale result cannot overwrite the
				// path of a newer asset.
				CancelPendingLoad();
				CancellationTokenSource source = _AutocompleteCancellationSource = new CancellationTokenSource();
				CatalogItemBase item = await CatalogOperations.GetItemBaseWithCallbacksAsync(_Asset.ItemId.Value, null, null, null, source);
				if (source.IsCancellationRequested)
					return;

				if (item != null)
				{
					_Asset.Path = item.FullPath;
					_PathTextbox.Text = _Asset.Path;
					_Asset.ResultType = item is CatalogItem profileItem ? profileItem.ResultType : null;
				}

				// Recorded even when the item came back null, so the same id is not looked up
				// again; a cancelled or failed lookup records nothing and is retried on the next
				// ApplyAsset.
				_AutocompleteAssetId = _Asset.ItemId.Value;
				RaiseItemResolved(EventArgs.Empty);
			}
			catch (OperationCanceledException) { }
			catch (Exception) { }
		}

		private void OnSelectedOptionChanged(object sender, EventArgs e)
		{
			// Without an asset there is nothing to update, so the selection change is ignored.
			if (_Asset != null && _TypeSelector != null)
			{
				if (_TypeSelector.SelectedOptionText == _PathText)
					_Asset.Type = CatalogAssetDefinitionType.Path;
				else if (_TypeSelector.SelectedOptionText == _ParameterText)
					_Asset.Type = CatalogAssetDefinitionType.Parameter;
				else if (_TypeSelector.SelectedOptionText == _ColumnText)
					_Asset.Type = CatalogAssetDefinitionType.Column;

				UpdateDefaultLayout();
				RaiseTypeChanged(EventArgs.Empty);
			}
		}

		private void OnParameterSelected(object sender, SelectionChangedEventArgs e)
		{
			// Runs only while an asset is bound, since reloads detach this handler.
			_Asset.ParameterName = _ParameterSelector.SelectedValue;
			RaiseDefinitionChanged(e);
		}

		private void OnColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_Asset.ColumnName = _ColumnSelector.SelectedValue;
			RaiseDefinitionChanged(e);
		}

		#endregion Event Handling

		#region Implementation

		/// <summary>
		/// Is used to store asset value and make selections for different types of assets:
		/// Path, Parameter, Column
		/// </summary>
		public CatalogAssetDefinition Asset
		{
			get { return (CatalogAssetDefinition)GetValue(AssetProperty); }
			set { SetValue(AssetProperty, value); }
		}

		/// <summary>
		/// When the <see cref="AssetProperty"/> is changed then we need to update the UI accordingly.
		/// </summary>
		private static void OnAssetDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			((CatalogAssetEditor)sender).ApplyAsset((CatalogAssetDefinition)args.NewValue);
		}

		/// <summary>
		/// When the asset is changed through code update the UI accordingly.
		/// </summary>
		public void ApplyAsset(CatalogAssetDefinition value)
		{
			CancelPendingLoad();
			_Asset = value;
			if (_Asset != null)
			{
				UpdateTypeSelection();
				UpdateDefaultLayout();

				if (_Asset.Type == CatalogAssetDefinitionType.Path)
				{
					_PathTextbox.Text = _Asset.Path;
					LoadCatalogItem();
				}
				else if (_Asset.Type == CatalogAssetDefinitionType.Parameter)
				{
					_ParameterSelector.SelectedValue = _Asset.ParameterName;
				}
				else if (_Asset.Type == CatalogAssetDefinitionType.Column)
				{
					_ColumnSelector.SelectedValue = _Asset.ColumnName;
				}
			}
			else
			{
				// With no asset the selector falls back to the first option, every input is
				// cleared and all three are hidden.
				_TypeSelector.SelectedOptionIndex = 0;
				_PathTextbox.Text = string.Empty;
				_ParameterSelector.Clear(false);
				_ColumnSelector.ClearSelection();
				WpfUtil.SetVisibility(false, _PathTextbox, _ParameterSelector, _ColumnSelector);
			}
		}

		#endregion Implementation

		#region Utilities

		private void UpdateTypeSelection()
		{
			if (_Asset != null && _TypeSelector != null)
			{
				// Detach the handler while selecting the option in code, so showing an asset
				// neither writes its type back nor raises TypeChanged.
				_TypeSelector.SelectionChanged -= OnSelectedOptionChanged;
				// The argument order must follow the numeric values of CatalogAssetDefinitionType.
				_TypeSelector.SelectedOptionText = HelperUtil.Choose((int)_Asset.Type, _PathText, _ParameterText, _ColumnText);
				_TypeSelector.SelectionChanged += OnSelectedOptionChanged;
			}
		}

		private void UpdateDefaultLayout()
		{
			if (_Asset == null)
				return;

			if (_Asset.Type == CatalogAssetDefinitionType.Path)
			{
				WpfUtil.SetVisibility(true, _PathTextbox);
				WpfUtil.SetVisibility(false, _ParameterSelector, _ColumnSelector);
			}
			else if (_Asset.Type == CatalogAssetDefinitionType.Parameter)
			{
				WpfUtil.SetVisibility(true, _ParameterSelector);
				WpfUtil.SetVisibility(false, _PathTextbox, _ColumnSelector);
				UpdateParameterSelectorItemsSource();
			}
			else if (_Asset.Type == CatalogAssetDefinitionType.Column)
			{
				WpfUtil.SetVisibility(true, _ColumnSelector);
				WpfUtil.SetVisibility(false, _PathTextbox, _ParameterSelector);
				UpdateColumnSelectorItemsSource();
			}
		}

		private void UpdateParameterSelectorItemsSource()
		{
			// Detach the handler while reloading items, so restoring the stored name does not
			// raise ValueChanged.
			_ParameterSelector.SelectionChanged -= OnParameterSelected;
			_ParameterSelector.Initialize(_Asset.ParameterName);
			_ParameterSelector.SelectionChanged += OnParameterSelected;
		}

		private void UpdateColumnSelectorItemsSource()
		{
			// Detach the handler while reloading items, so restoring the stored column does not
			// raise ValueChanged.
			_ColumnSelector.SelectionChanged -= OnColumnSelectionChanged;
			_ColumnSelector.LoadItemsFromStrings(_ColumnNames, _Asset.ColumnName, false);
			_ColumnSelector.SelectionChanged += OnColumnSelectionChanged;
		}

		#endregion Utilities

		#region Event Handlers

		protected void RaiseItemResolved(EventArgs e)
		{
			ItemResolved?.Invoke(this, e);
		}

		protected void RaiseDefinitionChanged(EventArgs e)
		{
			ValueChanged?.Invoke(this, e);
		}

		protected void RaiseTypeChanged(EventArgs e)
		{
			TypeChanged?.Invoke(this, e);
		}

		#endregion Event Handlers
	}
}
