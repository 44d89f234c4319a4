/*
 * Hosts the editor for a single PowerBiAssetFilter in a WPF control. Assigning the
 * PowerBiAssetFilter dependency property stores the object and copies its name, value,
 * multiple-values flag and separator into the child controls. It also wires the column box to load
 * columns through a PowerBiLoader, using the DataConnector and the two string fields set via
 * SetFilterName and SetFilterValue. TryValidate and then ApplyToFilter copy the edited values back
 * into the same filter object, and the separator is only kept while multiple values are enabled.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi;
using Morph.DataDrivers.PowerBi.Model;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for PowerBiAssetFilterControl.xaml
    /// </summary>
    internal sealed partial class PowerBiAssetFilterControl : UserControl
    {
        public PowerBiAssetFilterControl()
        {
            InitializeComponent();
        }

        #region Member vars

        /// <summary>
        /// Passed unchanged to the loader in LoadColumnsAsync, so it must be set before the column
        /// box asks for columns.
        /// </summary>
        private PowerBiDataConnector _dataConnector;

        private PowerBiAssetFilter _powerBiAssetFilter;

        /// <summary>
        /// Defaults to empty and is only read as the second argument of LoadReportColumnsAsync; it
        /// is not written into the filter object.
        /// </summary>
        private string _dataset = string.Empty;

        /// <summary>
        /// Defaults to empty and is only read as the third argument of LoadReportColumnsAsync.
        /// </summary>
        private string _table = string.Empty;

        /// <summary>
        /// One loader per control instance, shared by LoadColumnsAsync and ResetColumnCache so that
        /// a reset cancels the same loader that loads.
        /// </summary>
        private readonly PowerBiLoader _columnCombo3EventHelper = new PowerBiLoader();

        #endregion Member vars

        #region Accessors

        /// <summary>
        /// Returns the _dataset field, not the filter's Name property.
        /// </summary>
        public string GetFilterName()
        {
            return _dataset;
        }

        public void SetFilterName(string value)
        {
            _dataset = value;
        }

        public string GetFilterValue()
        {
            return _table;
        }

        public void SetFilterValue(string value)
        {
            _table = value;
        }

        /// <summary>
        /// Data connector from where to retrieve the data for this filter component user control
        /// </summary>
        public PowerBiDataConnector DataConnector
        {
            get => _dataConnector;
            set => _dataConnector = value;
        }

        #endregion Accessors

        #region Methods

        /// <summary>
        /// Does nothing when no filter is assigned, so assigning null leaves the controls showing
        /// their previous values.
        /// </summary>
        private void Initialize()
        {
            if (_powerBiAssetFilter != null)
            {
                // set name and value
                SetNameText(_powerBiAssetFilter.Name);
                SetComboValue(_powerBiAssetFilter.Value);
                SetCheckboxMultipleValues(_powerBiAssetFilter.MultipleValues);
                SetEnumComboSeparator(TextSeparator.TextSeparatorTypeFromString(_powerBiAssetFilter.Separator));

                // Hands over delegates rather than data; the name box calls LoadColumnsAsync and
                // ResetColumnCache later, when it needs the column list.
                nameTextBox.Configure(LoadColumnsAsync, ResetColumnCache,
                    ResourceStrings.ResolveString(548551884), ResourceStrings.ResolveString(548551926), ResourceStrings.ResolveString(548551830));

                // Runs after the toggle is set a few lines above, so separator visibility matches
                // the stored MultipleValues flag.
                SetColumnControlsWithMultipleAllowedBehavior();
            }
        }

        /// <summary>
        /// Checks the name box before the value box and stops at the first failure; navigateBack is
        /// handed to the failing box, and true means both passed.
        /// </summary>
        public bool TryValidate(Action navigateBack)
        {
            if (!nameTextBox.ValidateInput("Please choose a value for 'Column'.", false, navigateBack, false))
            {
                return false;
            }

            if (!valueTextBox.ValidateInput("Please choose a value for 'Separator'.", false, navigateBack, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finish UI validation and build the object for persistence 
        /// </summary>
        public void ApplyToFilter()
        {
            // Writes into the object stored by ConfigurePowerBiAssetFilter, so a filter must have
            // been assigned first.
            _powerBiAssetFilter.Name = GetNameText();
            _powerBiAssetFilter.Value = GetComboValue();
            _powerBiAssetFilter.MultipleValues = GetMultipleValues();
            // With the toggle off, the stored separator is always NoSeparator whatever the combo
            // shows; for example, Semicolon selected with multiple values unchecked is saved as
            // NoSeparator.
            _powerBiAssetFilter.Separator = _powerBiAssetFilter.MultipleValues ? TextSeparator.TextSeparatorToString(GetSeparatorValue()) : TextSeparator.TextSeparatorToString(TextSeparatorType.NoSeparator);
        }

        public void FocusNameBox()
        {
            nameTextBox.Focus();
        }

        /// <summary>
        /// A null type shows the global warning image with a fixed tooltip instead of a type icon.
        /// </summary>
        public void ShowColumnType(PowerBiColumnType? colType)
        {
            if (colType != null)
            {
                // The tooltip on the next line comes from the enum value's description.
                imageColType.Source = GetColumnTypeImage(colType.Value);
                imageColType.ToolTip = EnumUtil.GetEnumDescription(colType.Value);
            }
            else
            {
                imageColType.Source = Global.WarningImageSource;
                imageColType.ToolTip = "Unknown column data type";
            }
        }

        private void SetColumnControlsWithMultipleAllowedBehavior()
        {
            // The separator label and combo are visible only while the multiple-values toggle is
            // checked.
            WpfUtil.SetVisibility(GetMultipleValues(), labelSeparator, enumComboSeparator);
        }

        #endregion Methods

        #region Event handlers

        /// <summary>
        /// Re-evaluates separator visibility whenever the toggle raises its routed event.
        /// </summary>
        private void CheckBoxMultipleValues_OnRoutedEventHandler(object sender, RoutedEventArgs e)
        {
            SetColumnControlsWithMultipleAllowedBehavior();
        }

        private void ComboName_OnObjectSelectionChanged(object sender, ObjectEventArgs e)
        {
            // Selections that are not column metadata leave the type icon unchanged.
            if (e.Object is PowerBiAssetColumnMetadata powerBiAssetColumnMetadata)
            {
                ShowColumnType(powerBiAssetColumnMetadata.DataType);
            }
        }

        #endregion Event handlers

        #region Component Accessors

        #region Column Name combo

        /// <summary>
        /// Get Column Name combo
        /// </summary>
        public string GetNameText()
        {
            return nameTextBox.Text;
        }

        public void SetNameText(string value)
        {
            nameTextBox.Text = value;
        }

        #endregion Column Combo

        #region Value Combo

        /// <summary>
        /// Get Value combo
        /// </summary>
        private string GetComboValue()
        {
            return valueTextBox.Text;
        }

        private void SetComboValue(string value)
        {
            valueTextBox.Text = value;
        }

        #endregion Value Combo

        #region CheckBox MultipleValues

        /// <summary>
        /// Get the MultipleValues value
        /// </summary>
        private bool GetMultipleValues()
        {
            // Reads the nullable IsChecked through .Value, so it relies on the toggle holding true
            // or false.
            return multipleValuesToggle.IsChecked.Value;
        }

        private void SetCheckboxMultipleValues(bool value)
        {
            multipleValuesToggle.IsChecked = value;
        }

        #endregion CheckBox MultipleValues

        #region Enum Combo Separator

        /// <summary>
        /// Get Separator combo
        /// </summary>
        private TextSeparatorType GetSeparatorValue()
        {
            return enumComboSeparator.SelectedEnumValue<TextSeparatorType>();
        }

        private void SetEnumComboSeparator(TextSeparatorType value)
        {
            // Limits the combo to comma, semicolon and tab and preselects the stored value.
            enumComboSeparator.InitializeInclude(value, new[] { TextSeparatorType.Comma, TextSeparatorType.Semicolon, TextSeparatorType.Tab });
        }

        #endregion Enum Combo - Separator

        #endregion Component Accessors

        #region Cache accessors

        /// <summary>
        /// The result pairs the loaded items with an exception, so callers inspect the tuple
        /// instead of catching errors.
        /// </summary>
        public async Task<Tuple<IEnumerable, Exception>> LoadColumnsAsync()
        {
            return await _columnCombo3EventHelper.LoadReportColumnsAsync(DataConnector, GetFilterName(), GetFilterValue(), true);
        }

        public void ResetColumnCache()
        {
            // Cancels any column load in progress on the shared loader.
            _columnCombo3EventHelper?.CancelReportColumns();
        }

        #endregion Cache accessors

        #region Static routines

        /// <summary>
        /// Dependency property
        /// </summary>
        public static readonly DependencyProperty PowerBiAssetFilterProperty = DependencyProperty.Register(
            "PowerBiAssetFilter",
            typeof(PowerBiAssetFilter),
            typeof(PowerBiAssetFilterControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PowerBiAssetFilter_PropertyChanged));

        /// <summary>
        /// Called by WPF on every change of the dependency property, including bindings; the new
        /// value may be null, and Initialize then skips the refresh.
        /// </summary>
        private static void PowerBiAssetFilter_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PowerBiAssetFilterControl)d).ConfigurePowerBiAssetFilter((PowerBiAssetFilter)e.NewValue);
        }

        /// <summary>
        /// Get or set the PowerBiAssetfilter for this filter user control
        /// </summary>
        public PowerBiAssetFilter PowerBiAssetFilter
        {
            get => (PowerBiAssetFilter)GetValue(PowerBiAssetFilterProperty);
            set => SetValue(PowerBiAssetFilterProperty, value);
        }

        /// <summary>
        /// Store the filter and refresh the controls from it
        /// </summary>
        private void ConfigurePowerBiAssetFilter(PowerBiAssetFilter configurePowerBiAssetFilter)
        {
            // The field keeps the reference itself, so ApplyToFilter later mutates the object the
            // binding supplied.
            _powerBiAssetFilter = configurePowerBiAssetFilter;
            Initialize();
        }

        /// <summary>
        /// Image for a column data type
        /// </summary>
        public static ImageSource GetColumnTypeImage(PowerBiColumnType colType)
        {
            // Int64 and Double share one icon, and every type not listed here falls through to the
            // default image.
            switch (colType)
            {
                case PowerBiColumnType.Boolean:
                    return ResourceLoader.GetImage(ResourceStrings.ResolveString(548548200));
                case PowerBiColumnType.DateTime:
                    return ResourceLoader.GetImage(ResourceStrings.ResolveString(548548162));
                case PowerBiColumnType.Int64:
                case PowerBiColumnType.Double:
                    return ResourceLoader.GetImage(ResourceStrings.ResolveString(548548280));
                default:
                    return ResourceLoader.GetImage(ResourceStrings.ResolveString(548548188));
            }
        }

        #endregion Static routines
    }
}
