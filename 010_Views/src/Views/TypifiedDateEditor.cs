/*
 * Edits a TypifiedDate whose Type makes it a fixed date, a parameter name or a column name. A date
 * picker, a parameter combo box and a column combo box share grid column 0, and only the one
 * matching the type is visible, while a selector in column 1 switches the type. Setting the
 * TypifiedDate dependency property calls LoadTypifiedDate, which caches the value per type. User
 * edits update those caches, and SetTypifiedDate writes the one for the current type back into the
 * same object before ValueChanged or TypeChanged is raised. Callers supply the known columns and
 * the parameter provider.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Views
{
    sealed class TypifiedDateEditor : UserControl
    {
        readonly ValidatedDatePicker? itsDatePicker;
        readonly ParameterComboBox? itsParameterPicker;
        readonly MissableItemComboBox? itsColumnPicker;
        readonly SelectionOptionControl? itsSubstitutionPicker;

        /// <summary>
        /// These are per-type caches: itsSelectedDate, itsVariable and itsColumn each keep their
        /// last value, so switching the type and back restores the earlier entry instead of losing
        /// it.
        /// </summary>
        DateTime? itsSelectedDate = null;
        /// <summary>
        /// Column names offered by the column picker; null until SetKnownColumns or
        /// RefreshKnownColumns supplies them.
        /// </summary>
        IEnumerable<string>? itsColumns = null;
        /// <summary>
        /// The object last passed to LoadTypifiedDate, normally the dependency property's value.
        /// Edits change it in place without calling SetValue, so TypifiedDateChanged does not fire
        /// again for them.
        /// </summary>
        TypifiedDate? itsTypifiedDate;

        string itsVariable = string.Empty;
        string itsColumn = string.Empty;

        public TypifiedDateEditor()
        {
            var grid = new Grid();
            // Column 0 stretches and holds the three value editors stacked on one another; column
            // 1 sizes to the 24-unit type selector.
            WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);

            itsSubstitutionPicker = new SelectionOptionControl()
            { 
                Width = 24, 
                Height = 24, 
                ToolTip = S._Substitution_Parameter,
                ItemsText = RB.DateEditor_Placeholder
            };
            // Changing the selected option switches the TypifiedDate's type.
            itsSubstitutionPicker.SelectionChanged += itsSubstitutionPicker_IsVisibleChanged;
            WpfUtil.AddToGrid(itsSubstitutionPicker, grid, 1, 0);

            itsDatePicker = new ValidatedDatePicker() { Height = 24 };
            itsDatePicker.SelectedDateChanged += itsDatePicker_SelectedDateChanged;
            WpfUtil.AddToGrid(itsDatePicker, grid, 0, 0);

            itsParameterPicker = new ParameterComboBox() 
            { 
                Height = 24, 
                NewParameterType = typeof(DateParameter) 
            };
            itsParameterPicker.SelectionChanged += itsParameterPicker_SelectionChanged;
            WpfUtil.AddToGrid(itsParameterPicker, grid, 0, 0);

            itsColumnPicker = new MissableItemComboBox() { Height = 24 };
            itsColumnPicker.SelectionChanged += itsColumnPicker_SelectionChanged;
            WpfUtil.AddToGrid(itsColumnPicker, grid, 0, 0);

            Content = grid;
        }

        //--------------------------------------------------------------------------
        static void TypifiedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TypifiedDateEditor)d).LoadTypifiedDate((TypifiedDate?)e.NewValue);
        }

        /// <summary>
        /// A new value from a binding or the setter runs TypifiedDateChanged, which reloads all
        /// pickers through LoadTypifiedDate; two-way is the default binding mode.
        /// </summary>
        public static readonly DependencyProperty TypifiedDateProperty =
            DependencyProperty.Register(
                nameof(TypifiedDate),
                typeof(TypifiedDate),
                typeof(TypifiedDateEditor),
                new FrameworkPropertyMetadata(
                    default(TypifiedDate),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    TypifiedDateChanged)
            );

        //--------------------------------------------------------------------------
        public TypifiedDate? TypifiedDate
        {
            get { return (TypifiedDate)GetValue(TypifiedDateProperty); }
            set { SetValue(TypifiedDateProperty, value); }
        }

        public event EventHandler? TypeChanged;

        public event EventHandler? ValueChanged;

        //--------------------------------------------------------------------------
        protected void RaiseValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        //--------------------------------------------------------------------------
        protected void RaiseTypeChanged(EventArgs e)
        {
            TypeChanged?.Invoke(this, e);
        }

        //--------------------------------------------------------------------------
        void itsDatePicker_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Runs for any type, not just Date. The cache and the parameter picker's new-parameter
            // value always follow the date, and ValueChanged is raised, while SetTypifiedDate
            // stores the date only when the type is Date.
            itsSelectedDate = itsDatePicker?.SelectedDate;
            if (itsSelectedDate != null)
            {
                // The format yields a four-digit year, a two-digit month and a two-digit day
                // separated by hyphens; UpdateViewState uses the same format.
                itsParameterPicker!.NewParameterValue = itsSelectedDate.Value.ToString("yyyy-MM-dd");
            }
            else
            {
                itsParameterPicker!.NewParameterValue = string.Empty;
            }

            SetTypifiedDate();
            RaiseValueChanged(e);
        }

        //--------------------------------------------------------------------------
        public void LoadTypifiedDate(TypifiedDate? aValue)
        {
            // Only the cache for the loaded type is refreshed. The other two keep their earlier
            // values, which SetTypifiedDate writes when the type is switched.
            itsTypifiedDate = aValue;
            if (itsTypifiedDate != null)
            {
                if (itsTypifiedDate.Type == TypifiedDateType.Date)
                {
                    itsSelectedDate = itsTypifiedDate.DateValue;
                }
                else if (itsTypifiedDate.Type == TypifiedDateType.Parameter)
                {
                    itsVariable = itsTypifiedDate.Value;
                }
                else
                {
                    itsColumn = itsTypifiedDate.Value;
                }

                // The selector index is the enum's numeric value, so the option order must match
                // TypifiedDateType; UpdateViewState then shows the matching editor.
                itsSubstitutionPicker!.SelectedOptionIndex = (int)itsTypifiedDate.Type;
                UpdateViewState();
            }
            else
            {
                // With no value, the selector resets to its first option and all three editors are
                // hidden.
                itsSubstitutionPicker!.SelectedOptionIndex = 0;
                WpfUtil.SetVisibility(false, itsDatePicker!, itsParameterPicker!, itsColumnPicker!);
            }
        }

        //--------------------------------------------------------------------------
        void itsParameterPicker_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Assumes a loaded TypifiedDate, since itsTypifiedDate is dereferenced without a null
            // check. Selection changes are ignored unless the type is Parameter.
            if (itsTypifiedDate!.Type == TypifiedDateType.Parameter)
            {
                itsVariable = itsParameterPicker!.SelectedValue;
                SetTypifiedDate();
                RaiseValueChanged(e);
            }
        }

        //--------------------------------------------------------------------------
        void itsColumnPicker_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only the FirstValue type takes the column selection; like the parameter handler, it
            // needs a loaded TypifiedDate.
            if (itsTypifiedDate!.Type == TypifiedDateType.FirstValue)
            {
                itsColumn = itsColumnPicker!.SelectedValue;
                SetTypifiedDate();
                RaiseValueChanged(e);
            }
        }

        //--------------------------------------------------------------------------
        void itsSubstitutionPicker_IsVisibleChanged(object? sender, EventArgs e)
        {
            if (itsTypifiedDate != null && itsSubstitutionPicker != null)
            {
                // The option index is cast straight to TypifiedDateType. The cached value for the
                // new type is then written into the object before the editors are swapped and
                // TypeChanged is raised. With no loaded value, the change is ignored.
                itsTypifiedDate.Type = (TypifiedDateType)itsSubstitutionPicker.SelectedOptionIndex;
                SetTypifiedDate();
                UpdateViewState();
                RaiseTypeChanged(EventArgs.Empty);
            }
        }

        //--------------------------------------------------------------------------
        void SetTypifiedDate()
        {
            if (itsTypifiedDate != null)
            {
                if (itsTypifiedDate.Type == TypifiedDateType.Date)
                {
                    itsTypifiedDate.DateValue = itsSelectedDate;
                }
                else if (itsTypifiedDate.Type == TypifiedDateType.Parameter)
                {
                    itsTypifiedDate.Value = itsVariable;
                }
                else
                {
                    // Any type other than Date and Parameter stores the column name, so Value
                    // holds either a parameter name or a column name depending on Type.
                    itsTypifiedDate.Value = itsColumn;
                }
            }
        }

        //--------------------------------------------------------------------------
        void UpdateViewState()
        {
            // Only the three known types change the view; any other value leaves the editors'
            // visibility as it was.
            if (itsTypifiedDate!.Type == TypifiedDateType.Date)
            {
                WpfUtil.SetVisibility(true, itsDatePicker!);
                WpfUtil.SetVisibility(false, itsParameterPicker!, itsColumnPicker!);
                // The handler is detached while the picker is set from the cache, so restoring the
                // value does not write back or raise ValueChanged. The parameter picker's new
                // value is then synced with the same date text.
                itsDatePicker!.SelectedDateChanged -= itsDatePicker_SelectedDateChanged;
                itsDatePicker!.SelectedDate = itsSelectedDate;
                itsDatePicker!.SelectedDateChanged += itsDatePicker_SelectedDateChanged;
                itsParameterPicker!.NewParameterValue = itsSelectedDate != null ? itsSelectedDate.Value.ToString("yyyy-MM-dd") : string.Empty;
            }
            else if (itsTypifiedDate.Type == TypifiedDateType.Parameter)
            {
                WpfUtil.SetVisibility(true, itsParameterPicker!);
                WpfUtil.SetVisibility(false, itsDatePicker!, itsColumnPicker!);
                // The same detach-and-reattach pattern applies: Initialize selects the cached
                // variable without running the selection handler.
                itsParameterPicker!.SelectionChanged -= itsParameterPicker_SelectionChanged;
                itsParameterPicker!.Initialize(itsVariable);
                itsParameterPicker!.SelectionChanged += itsParameterPicker_SelectionChanged;
            }
            else if (itsTypifiedDate.Type == TypifiedDateType.FirstValue)
            {
                WpfUtil.SetVisibility(true, itsColumnPicker!);
                WpfUtil.SetVisibility(false, itsDatePicker!, itsParameterPicker!);
                UpdateColumns();
            }
        }

        //--------------------------------------------------------------------------
        void UpdateColumns()
        {
            itsColumnPicker!.SelectionChanged -= itsColumnPicker_SelectionChanged;
            // Loads itsColumns with itsColumn preselected while the handler is detached, so the
            // reload itself does not overwrite the cached column.
            itsColumnPicker!.LoadItemsFromStrings(itsColumns, itsColumn, false);
            itsColumnPicker!.SelectionChanged += itsColumnPicker_SelectionChanged;
        }

        //--------------------------------------------------------------------------
        public bool ValidateInput(string? aName, Action aNameAction)
        {
            // Each branch returns the result of the visible editor's own check, with aNameAction
            // passed through unchanged.
            if (itsTypifiedDate!.Type == TypifiedDateType.Date)
            {
                if (string.IsNullOrEmpty(aName))
                    aName = S._Date;
                return itsDatePicker!.ValidateSelectedDate(true, aNameAction);
            }
            else if (itsTypifiedDate.Type == TypifiedDateType.Parameter)
            {
                if (string.IsNullOrEmpty(aName))
                    aName = S._Parameter;
                return itsParameterPicker!.ValidateRequired(S._Parameter, aNameAction);
            }

            // FirstValue and any other type reach this point; an empty name falls back to S._Date
            // before the column check.
            if (string.IsNullOrEmpty(aName))
                aName = S._Date;
            return itsColumnPicker!.ValidateRequired(aName, aNameAction);
        }

        //--------------------------------------------------------------------------
        public void FocusInput()
        {
            // Without a loaded value, nothing receives focus.
            if (itsTypifiedDate == null)
                return;

            if (itsTypifiedDate.Type == TypifiedDateType.Date)
            {
                itsDatePicker!.Focus();
            }
            else if (itsTypifiedDate.Type == TypifiedDateType.Parameter)
            {
                itsParameterPicker!.Focus();
            }
            else
            {
                itsColumnPicker!.Focus();
            }
        }

        //--------------------------------------------------------------------------
        public string? ParameterName
        {
            get { return itsParameterPicker!.NewParameterName; }
            set { itsParameterPicker!.NewParameterName = value; }
        }

        //--------------------------------------------------------------------------
        public IEnumerable<string>? GetKnownColumns()
        {
            return itsColumns;
        }

        //--------------------------------------------------------------------------
        public void SetKnownColumns(IEnumerable<string>? aColumns)
        {
            itsColumns = aColumns;
            // Known columns are reloaded into the picker only while the type is FirstValue.
            // Otherwise they are stored and loaded when UpdateViewState switches to that type.
            if (itsTypifiedDate!= null && itsTypifiedDate.Type == TypifiedDateType.FirstValue)
            {
                UpdateColumns();
            }
        }

        //--------------------------------------------------------------------------
        public void SetDateAndColumns(TypifiedDate aTypeDate, MetaDataset? aMetaDataset)
        {
            // Assigning the property runs LoadTypifiedDate when the value changes, so the type is
            // current before the columns are refreshed.
            TypifiedDate = aTypeDate;
            RefreshKnownColumns(aMetaDataset);
        }

        //--------------------------------------------------------------------------
        public void RefreshKnownColumns(MetaDataset? aMetaDataset)
        {
            if (aMetaDataset != null && TypifiedDate != null)
            {
                // The current column name is passed only for FirstValue, and null otherwise. With
                // no dataset or no value, the known columns stay as they were.
                SetKnownColumns(MetaDataset.GetKnownColumnNames(aMetaDataset, 
                    TypifiedDate.Type == TypifiedDateType.FirstValue ? TypifiedDate.Value : null));
            }
        }

        //--------------------------------------------------------------------------
        public ParameterEditorBase? GetParameterProvider()
        {
            // The provider lives on the parameter picker, and this editor keeps no copy of it.
            return itsParameterPicker!.ParametersProvider;
        }

        //--------------------------------------------------------------------------
        public void SetParameterProvider(ParameterEditorBase? aProvider)
        {
            itsParameterPicker!.ParametersProvider = aProvider;
        }
    }
}
