/*
 * UserControl that edits one CatalogCommandItemDefinition whose Type selects the value source: a
 * catalog path, a parameter name or a column name. A mode selector switches Type. The three inputs
 * share one grid cell, and UpdateUI shows only the one that matches. Assigning Item, through the
 * two-way dependency property or SetItem, cancels any pending path lookup and pushes the item's
 * values into the inputs. User edits write straight back into the same item object and raise
 * Changed, while a mode switch raises ItemChanged. Catalog rules resolve their display path
 * asynchronously from ItemId, and results for an item no longer bound are discarded.
 */
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Parameters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CharInput
{
    internal sealed class ParameterSourceEditor : UserControl
    {
        /// <summary>
        /// These localized labels are both the selector's options and the values compared in
        /// RadioButton_SelectionChanged. UpdateRadioButton passes them to HelperUtil.Choose in this
        /// order together with (int)mItem.Type, so the order has to agree with the enum values.
        /// </summary>
        private static readonly string DirectoryType = Header.COMMAND_ITEM_CATALOG_RADIOBUTTON.Localize();
        private static readonly string Parameter = Header.COMMAND_ITEM_PARAMETER_RADIOBUTTON.Localize();
        private static readonly string Column = Header.COMMAND_ITEM_COLUMN_RADIOBUTTON.Localize();
        private readonly ModeSelector mRadioButton;
        private readonly CatalogPathPicker mItemPathTextBox  ;
        private readonly ParameterComboBox mParameterComboBox;
        private readonly ColumnComboBox mColumnComboBox;

        /// <summary>
        /// Binds two-way by default; each change runs ItemProperty_PropertyChanged, which hands the
        /// new value to SetItem.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ItemProperty =
                                                                 System.Windows.DependencyProperty.Register("Item",
                                                                 typeof(CatalogCommandItemDefinition), typeof(ParameterSourceEditor),
                                                                 new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ItemProperty_PropertyChanged));

        /// <summary>
        /// Column names offered by the column combo box, set by LoadColumnNames and reused on every
        /// UpdateColumnCombobox.
        /// </summary>
        private IEnumerable<string> mAutoCompleteColumnNames;
        /// <summary>
        /// Belongs to the latest LoadCabinetItem call; CancelLoad cancels it.
        /// </summary>
        private System.Threading.CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// ItemId whose path was last looked up; LoadCabinetItem skips a lookup for the same id.
        /// </summary>
        private Guid mItemPathItemId;
        private bool mUsesItemPath;
        /// <summary>
        /// The item being edited, mutated in place by the handlers; it is the value last passed to
        /// SetItem.
        /// </summary>
        private CatalogCommandItemDefinition mItem;

        public ParameterSourceEditor()
        {
            Grid gridRoot = new Grid() {  };
            WpfUtil.AddGridColumns(gridRoot, new GridLength(1, GridUnitType.Star), GridLength.Auto);
            mRadioButton = new ModeSelector()
                {
                    Width = 24,
                    Height = 24,
                    ToolTip = Header.RULE_SET_BUTTON_TOOLTIP.Localize(),
                    GroupValues = DirectoryType + WpfUtil.RadioButtonOptionSeparator + Parameter + WpfUtil.RadioButtonOptionSeparator + Column
                };
            mRadioButton.RadioButtonChanged += RadioButton_SelectionChanged;
            WpfUtil.AddToGrid(mRadioButton, gridRoot, 1, 0, 1, 1);
            mItemPathTextBox = TimerFactory.GetRuleTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, true);
            mItemPathTextBox.SetInitialValue(ImageLoader.GetImage(Header.MAIN_MENU_FILE), Header.RULE_SET_BUTTON_TOOLTIP, mDirectoryRuleTextControl_BrowseButtonClicked);
            // The path box and both combo boxes go into the same cell, so they overlap and
            // UpdateUI decides which one is visible.
            WpfUtil.AddToGrid(mItemPathTextBox, gridRoot, 0, 0, 1, 1);
            mParameterComboBox = new ParameterComboBox() { Height = 24 };            
            mParameterComboBox.SelectionChanged +=mParameterNameComboBox_SelectionChanged;
            WpfUtil.AddToGrid(mParameterComboBox, gridRoot, 0, 0, 1, 1);
            mColumnComboBox = new ColumnComboBox() {  Height = 24 };
            mColumnComboBox.SelectionChanged += mColumnComboBox_SelectionChanged;
            WpfUtil.AddToGrid(mColumnComboBox, gridRoot, 0, 0, 1, 1);
            // Installs the catalog-choice browse callback through the UsesItemPath setter.
            UsesItemPath = false;
            this.Content = gridRoot;
        }

        private void RadioButton_SelectionChanged(object sender, EventArgs e)
        {
            if (mItem != null && mRadioButton != null)
            {
                // Maps the selected label back to Type; a label matching none leaves Type as it
                // was. UpdateUI then swaps the visible input, and ItemChanged rather than Changed
                // tells listeners that the kind of item changed.
                if (mRadioButton.GetSelectedValue() == DirectoryType)
                    mItem.Type = CatalogCommandItemDefinitionType.CatalogRule;
                else if (mRadioButton.GetSelectedValue() == Parameter)
                    mItem.Type = CatalogCommandItemDefinitionType.ParameterRule;
                else if (mRadioButton.GetSelectedValue() == Column)
                    mItem.Type = CatalogCommandItemDefinitionType.ColumnRule;
                UpdateUI();
                RaiseTypeChanged(EventArgs.Empty);
            }
        }

        private void mParameterNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writes the selection straight into the bound item. UpdateParameterCombobox detaches
            // this handler while it reloads, so programmatic loads do not write back.
            this.mItem.ParameterName = mParameterComboBox.SelectedValue;
            RaiseChanged(e);
        }

        private void mColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.mItem.ColumnName = mColumnComboBox.SelectedValue;
            RaiseChanged(e);
        }

        private void UpdateRadioButton()
        {
            if (mItem != null && mRadioButton != null)
            {
                // Detached while the selection is set in code, so syncing from the item does not
                // fire RadioButton_SelectionChanged and raise ItemChanged.
                mRadioButton.RadioButtonChanged -= RadioButton_SelectionChanged;
                mRadioButton.SetSelectedValue(HelperUtil.Choose((int)mItem.Type, DirectoryType, Parameter, Column));
                mRadioButton.RadioButtonChanged += RadioButton_SelectionChanged;
            }
        }

        private void UpdateUI()
        {
            if (mItem == null)
                return;
            // Other Type values leave visibility unchanged. Combo contents are reloaded only for
            // the box being shown, from the item's current name.
            if (mItem.Type == CatalogCommandItemDefinitionType.CatalogRule)
            {
                WpfUtil.SetVisibility(true, mItemPathTextBox);
                WpfUtil.SetVisibility(false, mParameterComboBox, mColumnComboBox);
            }
            else if (mItem.Type == CatalogCommandItemDefinitionType.ParameterRule)
            {
                WpfUtil.SetVisibility(true, mParameterComboBox);
                WpfUtil.SetVisibility(false, mItemPathTextBox, mColumnComboBox);
                UpdateParameterCombobox();
            }
            else if (mItem.Type == CatalogCommandItemDefinitionType.ColumnRule)
            {
                WpfUtil.SetVisibility(true, mColumnComboBox);
                WpfUtil.SetVisibility(false, mItemPathTextBox, mParameterComboBox);
                UpdateColumnCombobox();
            }
        }

        private void UpdateParameterCombobox()
        {
            mParameterComboBox.SelectionChanged -= mParameterNameComboBox_SelectionChanged;
            mParameterComboBox.Initialize(mItem.ParameterName);
            mParameterComboBox.SelectionChanged += mParameterNameComboBox_SelectionChanged;
        }

        private void UpdateColumnCombobox()
        {
            mColumnComboBox.SelectionChanged -= mColumnComboBox_SelectionChanged;
            mColumnComboBox.Initialize(mAutoCompleteColumnNames, mItem.ColumnName, addEmptyAtFirstItem: false);
            mColumnComboBox.SelectionChanged += mColumnComboBox_SelectionChanged;
        }
       
        /// <summary>
        /// Validates the directory rule if it isn't local or remote root directory.
        /// </summary>
        /// <returns></returns>
        public bool ValidateInput(string pErrorHeader, Action pActionIfError)
        {
            // No item counts as invalid. A catalog rule pointing at the root directory passes
            // without a path, since the full-path browser clears the path in that case. Any type
            // other than catalog or parameter is validated as a column rule.
            if (mItem == null)
                return false;
            if (mItem.Type == CatalogCommandItemDefinitionType.CatalogRule)
                return mItem.IsRootDirectory || mItemPathTextBox.ValidateRequired(pErrorHeader, pActionIfError: pActionIfError);
            else if (mItem.Type == CatalogCommandItemDefinitionType.ParameterRule)
                return mParameterComboBox.ValidateRequired(Header.COMMAND_ITEM_PARAMETER_RADIOBUTTON, pActionIfError: pActionIfError);
            return mColumnComboBox.ValidateRequired(Header.COMMAND_ITEM_COLUMN_RADIOBUTTON, pActionIfError: pActionIfError);
        }

        public void FocusInput()
        {
            if (mItem == null)
                return;
            // As in ValidateInput, any type other than catalog or parameter falls through to the
            // column box.
            if (mItem.Type == CatalogCommandItemDefinitionType.CatalogRule)
                mItemPathTextBox.Focus();
            else if (mItem.Type == CatalogCommandItemDefinitionType.ParameterRule)
                mParameterComboBox.Focus();
            else 
                mColumnComboBox.Focus();
        }

        public void SetPathEnabled(bool pIsVisible)
        {
            mItemPathTextBox.SetTitleVisibility(pIsVisible);
        }

        public void Load(CatalogCommandItemDefinition pItem, MetaDataset pMetaDataset)
        {
            // Setting Item runs SetItem through the property callback only when the value actually
            // changes. LoadColumnNames then reads mItem.Type, so pItem must not be null.
            this.Item = pItem;
            LoadColumnNames(pMetaDataset);
        }

        public void LoadColumnNames(MetaDataset pMetaDataset)
        {
            // For a column rule the current ColumnName is passed along with the dataset; for other
            // types null is passed.
            this.mAutoCompleteColumnNames = MetaDataset.GetKnownColumnNames(pMetaDataset, (this.mItem.Type == CatalogCommandItemDefinitionType.ColumnRule ? this.mItem.ColumnName : null));
            UpdateColumnCombobox();
        }

        /// <summary>
        /// Used for directory rule if dialog is for local directory
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string mDirectoryRuleTextControl_BrowseButtonClicked(string value)
        {
            // Cancels any in-flight LoadCabinetItem so its result cannot overwrite the path picked
            // here.
            CancelLoad();
            var result = CatalogService.BrowseCatalogWithChoiceListAndGetPath(mItem.Path, Window.GetWindow(this));
            // A null result, or a chosen entry that is not a CatalogItemBase, changes nothing and
            // returns null.
            if (result != null)
            {
                var item = result.Item2 as CatalogItemBase;
                if (item != null)
                {
                    mItem.ItemId = item.Id;
                    mItem.Path = item.FullPath;
                    RaiseChanged(EventArgs.Empty);
                    return mItem.Path;
                }
            }
            return null;
        }

        // Used when dialog is for remote or project or removable directory as a directory control
        private string mDirectoryRuleTextControl_BrowseFullPathButtonClicked(string value)
        {
            CancelLoad();
            var result = CatalogService.BrowseCatalogFolderAndGetPath(mItem.Path, Window.GetWindow(this));
            if (result != null)
            {
                var item = result.Item2 as CatalogItemBase;
                if (item != null)
                {
                    mItem.ItemId = item.Id;
                    mItem.Path = item.FullPath;
                    mItem.IsRootDirectory = false;
                }
                else
                {
                    // Choosing the local directory entry, which is not a catalog item, marks the
                    // item as root with an empty path and Guid.Empty. ValidateInput accepts that
                    // state through IsRootDirectory.
                    if (result.Item1 == Header.DIALOG_LOCAL_DIRECTORY)
                    {
                        mItem.Path = string.Empty;
                        mItem.ItemId = Guid.Empty;
                        mItem.IsRootDirectory = true;
                    }
                }
                // Raised for every non-null result, even when neither branch changed the item.
                RaiseChanged(EventArgs.Empty);
                return mItem.Path;
            }
            return null;
        }

        public string NewParameterName
        {
            get { return mParameterComboBox.NewParameterName;  }
            set { mParameterComboBox.NewParameterName = value; }
        }

        private async void LoadCabinetItem()
        {
            // Nothing to do without an ItemId, or when this id was already resolved.
            if (!mItem.ItemId.HasValue || mItem.ItemId.Value == mItemPathItemId)
                return;
            CancelLoad();
            // Cancellation and lookup failures both end silently inside this try, and the box
            // keeps the stored path. An exception escaping an async void method would otherwise be
            // raised on the UI synchronization context.
            try
            {
                mCancellationTokenSource = new System.Threading.CancellationTokenSource();
                // Captures the bound item; if SetItem switches items during the await, the
                // reference check discards the result for the old one.
                var boundItem = mItem;
                var item = await CatalogService.GetCatalogItemAsync(mItem.ItemId.Value, null, null, null, mCancellationTokenSource);
                if (!ReferenceEquals(boundItem, mItem))
                    return;
                if (item != null)
                {
                    mItem.Path = item.FullPath;
                    mItemPathTextBox.Text = mItem.Path;
                }
                // Recorded even when the lookup returned null, so the same id is not looked up
                // again.
                mItemPathItemId = mItem.ItemId.Value;
            }
            catch (OperationCanceledException)
            {
                // Nothing need to do.
            }
            catch (Exception)
            {
                // Nothing need to do.
            }
        }

        public void CancelLoad()
        {
            // Only cancels; the next LoadCabinetItem replaces the source with a new one.
            if (mCancellationTokenSource != null)
                mCancellationTokenSource.Cancel();
        }

        public bool UsesItemPath
        {
            get
            {
                return mUsesItemPath;
            }
            set
            {
                mUsesItemPath = value;
                // True selects the folder browser, which can also choose the local root directory;
                // false selects the catalog choice list.
                if (mUsesItemPath)
                    mItemPathTextBox.SetInitialValue(ImageLoader.GetImage(Header.MAIN_MENU_FILE), Header.EMAIL_ATTACHMENT_ATTACHED_FILES_FOLDER_BROWSE, mDirectoryRuleTextControl_BrowseFullPathButtonClicked);
                else
                    mItemPathTextBox.SetInitialValue(ImageLoader.GetImage(Header.MAIN_MENU_FILE), Header.RULE_SET_BUTTON_TOOLTIP, mDirectoryRuleTextControl_BrowseButtonClicked);
                mParameterComboBox.NewParameterName = mUsesItemPath ? "" : "";
            }
        }

        public CatalogCommandItemDefinition Item
        {
            get { return (CatalogCommandItemDefinition)GetValue(ItemProperty); }
            set { this.SetValue(ItemProperty, value); }
        }

        public void SetItem(CatalogCommandItemDefinition pItem)
        {
            // Cancelled first so that a lookup started for the previous item stops.
            CancelLoad();
            mItem = pItem;
            if (mItem != null)
            {
                UpdateRadioButton();
                UpdateUI();
                if (mItem.Type == CatalogCommandItemDefinitionType.CatalogRule)
                {
                    // Shows the stored path at once; LoadCabinetItem may then replace it with the
                    // catalog's current path for ItemId.
                    mItemPathTextBox.Text = mItem.Path;
                    LoadCabinetItem();
                }
                else if (mItem.Type == CatalogCommandItemDefinitionType.ParameterRule)
                {
                    mParameterComboBox.SelectedValue = mItem.ParameterName;
                }
                else if (mItem.Type == CatalogCommandItemDefinitionType.ColumnRule)
                {
                    mColumnComboBox.SelectedValue = mItem.ColumnName;
                }
            }
            else
            {
                // With no item, the selector returns to its first option and every input is
                // cleared and hidden, while the selector itself stays visible.
                mRadioButton.SelectedIndex = 0;
                mItemPathTextBox.Text = string.Empty;
                mParameterComboBox.Clear(false);
                mColumnComboBox.Clear();
                WpfUtil.SetVisibility(false, mItemPathTextBox, mParameterComboBox, mColumnComboBox);
            }
        }

        private static void ItemProperty_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ParameterSourceEditor)d).SetItem((CatalogCommandItemDefinition)e.NewValue);
        }

        /// <summary>
        /// Changed reports edits to the value (path, parameter or column name); ItemChanged reports
        /// a switch of Type.
        /// </summary>
        public event EventHandler Changed;
        public event EventHandler ItemChanged;

        protected void RaiseChanged(EventArgs e)
        {
            if (Changed != null)
                Changed(this, e);
        }

        protected void RaiseTypeChanged(EventArgs e)
        {
            if (ItemChanged != null)
                ItemChanged(this, e);
        }
    }
}
