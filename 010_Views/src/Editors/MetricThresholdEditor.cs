/*
 * Edits a metric threshold definition that is either a fixed number or an internal value path,
 * bound through the Value dependency property. A type selector sits beside a numeric editor and a
 * path text box that share one grid position, and SetComponentVisibility shows whichever one
 * matches the definition's type. Setting Value runs SetDefinition, which caches both values,
 * selects the type without running the selection handler and shows the matching editor. Edits are
 * written straight into the held definition object and raise ValueChanged, while a change of type
 * writes that type's cached value back and raises ThresholdTypeChanged.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using MetricThresholdDefinition = Morph.CSContracts.Catalog.Results.MetricThresholdDefinition;
using CatalogMetricThresholdType = Morph.CSContracts.CatalogMetricThresholdType;
using CollectionUtil = Morph.CSContracts.Util.CollectionUtil;
using HelperUtil = Morph.CSContracts.Util.HelperUtil;
using WpfUtil = Morph.CSContracts.Util.WpfUtil;
using Localizer = Morph.CSContracts.Localization.Localizer;
using DecimalHelper = Morph.FSContracts.DecimalHelper;

namespace Editors
{
    /// <summary>
    /// Edits a metric threshold as either a fixed value or an internal value path.
    /// </summary>
    internal sealed class MetricThresholdEditor : UserControl
    {
        #region Fields and Constructors

        /// <summary>
        /// Fixed value types string constant.
        /// </summary>
        private static readonly String FixedValueTypeString = Localizer.Localize("Fixed Value");
        /// <summary>
        /// Internal path type string constant.
        /// </summary>
        private static readonly String InternalPathTypeString = Localizer.Localize("Internal Path");

        /// <summary>
        /// The fixed value.
        /// </summary>
        private decimal? fixedValue = null;

        /// <summary>
        /// The value path.
        /// </summary>
        private String valuePath = String.Empty;

        /// <summary>
        /// The m value threshold type control.
        /// </summary>
        private readonly ValueSelector mValueThresholdTypeControl = null;

        /// <summary>
        /// The m fixed value control.
        /// </summary>
        private readonly ExtendedNumericUpDown mFixedValueControl = null;
        /// <summary>
        /// The m value path control.
        /// </summary>
        private readonly NameTextBox mValuePathControl = null;
        /// <summary>
        /// The threshold definition.
        /// </summary>
        private MetricThresholdDefinition thresholdDefinition = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetricThresholdEditor"/> class.
        /// </summary>
        public MetricThresholdEditor()
        {
            var ControlContainingGrid = new Grid();
            WpfUtil.AddGridColumns(ControlContainingGrid, new GridLength(1, GridUnitType.Star), GridLength.Auto);

            this.mValueThresholdTypeControl = new ValueSelector()
            {
                Width = 24,
                Height = 24,
                ToolTip = Localizer.Localize("Select the Threshold Value Type."),
                SelectedValue = FixedValueTypeString + "|" + InternalPathTypeString
            };
            // The handler stays attached for the control's lifetime, apart from the short detach
            // in SetThresholdType.
            mValueThresholdTypeControl.SelectionChanged += selection_Changed;
            WpfUtil.AddToGrid(mValueThresholdTypeControl, ControlContainingGrid, 1, 0);

            TextChangedEventHandler textChanged = new TextChangedEventHandler(ValuePathChanged);
            this.mValuePathControl = ControlFactory.CreateTextBox(null, null, 24, null,
                HorizontalAlignment.Stretch, VerticalAlignment.Center, textChanged, false);
            this.mValuePathControl.AddBrowseButton(ImageResources.GetImage("Browse"),
                                                   "Metric Threshold",
                                                   BrowseValuePathAsync);
            // The path box and the numeric editor are placed at the same grid position; only one
            // of them is visible at a time.
            WpfUtil.AddToGrid(mValuePathControl, ControlContainingGrid, 0, 0);

            textChanged = new TextChangedEventHandler(FixedValueChanged);
            this.mFixedValueControl = ControlFactory.CreateNumericUpDown(null, null, true, null, null,
                                                             HorizontalAlignment.Stretch, VerticalAlignment.Center,
                                                             textChanged);
            mFixedValueControl.EnableInputValidation = false;
            WpfUtil.AddToGrid(mFixedValueControl, ControlContainingGrid, 0, 0);

            this.Content = ControlContainingGrid;
        }

        #endregion

        #region Dependency Properties and Related

        /// <summary>
        /// The definition property.
        /// </summary>
        public static readonly DependencyProperty DefinitionProperty = DependencyProperty.Register("Value",
                                                                       typeof(MetricThresholdDefinition),
                                                                       typeof(MetricThresholdEditor),
                                                                       new FrameworkPropertyMetadata(null,
                                                                               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                               OnDefinitionChanged));

        /// <summary>
        /// Called when [value changed].
        /// </summary>
        /// <param name="d">The obj.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnDefinitionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MetricThresholdEditor)d).SetDefinition(e.NewValue as MetricThresholdDefinition);
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public MetricThresholdDefinition Value
        {
            get
            {
                return ((MetricThresholdDefinition)(this.GetValue(MetricThresholdEditor.DefinitionProperty)));
            }
            set
            {
                this.SetValue(MetricThresholdEditor.DefinitionProperty, value);
            }
        }

        /// <summary>
        /// Applies a new threshold definition to the controls.
        /// </summary>
        public void SetDefinition(MetricThresholdDefinition newValue)
        {
            thresholdDefinition = newValue;
            // A null definition resets the selector to its first entry and hides both editors; the
            // cached fixedValue and valuePath are left as they were.
            if (thresholdDefinition == null)
            {
                // The selection handler is still attached here, but it does nothing while
                // thresholdDefinition is null.
                this.mValueThresholdTypeControl.SelectedItemIndex = 0;
                WpfUtil.SetVisibility(false, mFixedValueControl, mValuePathControl);
            }
            else
            {
                // Both cached fields are refreshed from the new definition, which keeps a value for
                // each type, so switching type later restores this definition's own value, not one
                // left from an earlier definition.
                this.fixedValue = thresholdDefinition.FixedValue != null ? DecimalHelper.normalize(thresholdDefinition.FixedValue.Value) : (decimal?)null;
                this.valuePath = thresholdDefinition.ValuePath;
                // The selector is updated before visibility; SetComponentVisibility reads the type
                // from the definition, not the selector, and pushes the cached value into the
                // visible editor.
                SetThresholdType();
                SetComponentVisibility();
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// ValueChanged fires on each edit in either editor; ThresholdTypeChanged fires when the
        /// user changes the type.
        /// </summary>
        public event EventHandler ValueChanged;
        public event EventHandler ThresholdTypeChanged;

        protected void RaiseValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        protected void RaiseThresholdTypeChanged(EventArgs e)
        {
            ThresholdTypeChanged?.Invoke(this, e);
        }

        void selection_Changed(object sender, EventArgs e)
        {
            // Selection changes are ignored while no definition is held, as during the reset in
            // SetDefinition.
            if (thresholdDefinition != null && mValueThresholdTypeControl != null)
            {
                // The selected text is compared with the localized labels; text that matches
                // neither label leaves the definition unchanged but still refreshes visibility and
                // raises the event.
                var SelectedItemString = mValueThresholdTypeControl.GetSelectedText();
                if (SelectedItemString == FixedValueTypeString)
                {
                    thresholdDefinition.ThresholdType = CatalogMetricThresholdType.Fixed;
                    // Restores the cached value for the chosen type. Example: a definition loads
                    // with FixedValue 5, the user types 7, switches to Internal Path and back;
                    // fixedValue still holds 7, so the definition gets 7.
                    thresholdDefinition.FixedValue = fixedValue;
                }
                else if (SelectedItemString == InternalPathTypeString)
                {
                    thresholdDefinition.ThresholdType = CatalogMetricThresholdType.InternalPath;
                    thresholdDefinition.ValuePath = valuePath;
                }

                SetComponentVisibility();
                // Raised after visibility is updated, so handlers see the editor for the new type
                // already shown.
                RaiseThresholdTypeChanged(EventArgs.Empty);
            }
        }

        void ValuePathChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the cache and the definition in step, so a later switch of type writes this
            // text back.
            valuePath = mValuePathControl.Text;
            thresholdDefinition.ValuePath = valuePath;
            RaiseValueChanged(EventArgs.Empty);
        }
        
        void FixedValueChanged(object senders, TextChangedEventArgs e)
        {
            // The numeric editor's Value is read on each text change, so the cache and the
            // definition follow what is typed.
            fixedValue = mFixedValueControl.Value;
            thresholdDefinition.FixedValue = this.fixedValue;

            RaiseValueChanged(EventArgs.Empty);
        }

        #endregion

        #region Other Methods
        
        void SetThresholdType()
        {
            if (thresholdDefinition ==  null || mValueThresholdTypeControl ==  null)
            {
                return;
            }
            // Detaching around SelectItem keeps a selection made by this code from running
            // selection_Changed, which would write into the definition and raise
            // ThresholdTypeChanged as if the user had switched.
            this.mValueThresholdTypeControl.SelectionChanged -= selection_Changed;
            // The type's numeric value chooses between the two labels, which are listed in Fixed
            // then Internal Path order.
            mValueThresholdTypeControl.SelectItem(HelperUtil.Choose((Int32)thresholdDefinition.ThresholdType,
                                                                      FixedValueTypeString,
                                                                      InternalPathTypeString));
            this.mValueThresholdTypeControl.SelectionChanged += selection_Changed;
        }
        
        /// <summary>
        /// Validates this instance. This method checks for non-null threshold values.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid, <c>false</c> otherwise.</returns>
        public Boolean ValidateInput(Action callBack)
        {
            bool ret = true;
            // Only the check for the definition's current type applies. Example: Fixed with
            // fixedValue 0 passes because only null is rejected, while Internal Path with a
            // valuePath of spaces fails because whitespace counts as empty.
            if (thresholdDefinition.ThresholdType == CatalogMetricThresholdType.Fixed && fixedValue == null)
            {
                if (callBack != null)
                {
                    // The callback runs before focus moves and before the message box is shown.
                    callBack();
                }

                mFixedValueControl.Focus();
                DialogHelper.ShowMessage(Localizer.Localize("The Threshold Value cannot be empty."), this);
                ret =  false;
            }
            else if (thresholdDefinition.ThresholdType == CatalogMetricThresholdType.InternalPath &&
                    string.IsNullOrWhiteSpace(valuePath))
            {
                if (callBack != null)
                {
                    callBack();
                }

                mValuePathControl.Focus();
                DialogHelper.ShowMessage(Localizer.Localize("The Threshold Value Path cannot be empty."), this);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Sets the focus.
        /// </summary>
        public void FocusInput()
        {
            if (thresholdDefinition == null)
            {
                return;
            }
            // Uses the same type tests as SetComponentVisibility, so focus lands on the editor
            // that is visible.
            if (thresholdDefinition.ThresholdType == CatalogMetricThresholdType.Fixed)
            {
                mFixedValueControl.Focus();
            }
            else if (thresholdDefinition.ThresholdType == CatalogMetricThresholdType.InternalPath)
            {
                mValuePathControl.Focus();
            }
        }

        /// <summary>
        /// Lets the user pick a column for the value path.
        /// </summary>
        /// <param name="partial">The partial.</param>
        /// <returns>Task&lt;System.String&gt;.</returns>
        public async Task<String> BrowseValuePathAsync(String partial)
        {
            // Column names are requested for the window that hosts this control.
            var columns = await FolderBrowser.GetColumnNamesAsync(Window.GetWindow(this));

            // An empty string is returned both when there are no columns and when the column
            // selection is not confirmed.
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return string.Empty;
            }

            // The partial text goes in by reference as the starting value and is replaced with the
            // chosen column.
            Object text = partial;
            if (ConnectorNavigator.SelectColumn(columns, ref text, null,
                        "Select a Column", Window.GetWindow(this)))
            {
                return text.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets the visibility of the column based on the value threshold type.
        /// </summary>
        void SetComponentVisibility()
        {
            if (thresholdDefinition == null)
            {
                return;
            }

            if (thresholdDefinition.ThresholdType == CatalogMetricThresholdType.Fixed)
            {
                WpfUtil.SetVisibility(true, this.mFixedValueControl);
                WpfUtil.SetVisibility(false, mValuePathControl);
                // Refills the shown editor from the cache, so it displays this definition's value
                // rather than the one from a previous definition.
                mFixedValueControl.Value = fixedValue;
            }
            else if (thresholdDefinition.ThresholdType == CatalogMetricThresholdType.InternalPath)
            {
                WpfUtil.SetVisibility(true, mValuePathControl);
                WpfUtil.SetVisibility(false, this.mFixedValueControl);
                // The path box reads the definition's ValuePath, which SetDefinition and
                // selection_Changed keep equal to the cached valuePath.
                mValuePathControl.Text = thresholdDefinition.ValuePath;
            }
        }

        #endregion
    }
}
