using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Presents the user with a control that allows them to enter or select a date. The
    /// control will allow for known parameter selection, column selection or literal entry of a date.
    /// </summary>
    internal sealed class DateControl : UserControl
    {
        /// <summary>
        /// Chooses which of the three editors is active; its SelectedType is cast to and from
        /// TypifiedDateType, so the control's integer values must line up with that enum.
        /// </summary>
        private readonly ActionTypeImageButton ddlImageType;
                 
        /// <summary>
        /// The calendar, parameter combo and column selector all sit in grid cell (0,0), stacked on
        /// top of each other; UpdateControlVisibilty keeps only one of them visible at a time.
        /// </summary>
        private readonly DatePicker cboCalender;
            
        private readonly ParameterComboBox ParameterCombo;

        private readonly ColumnSelector cboColumns;

        /// <summary>
        /// Each mode keeps its own last value (dateValue, stringDateValue, columnValue), so
        /// switching modes and back brings the earlier entry back instead of losing it.
        /// </summary>
        private DateTime? dateValue;

        private IEnumerable<string> columnNames;

        /// <summary>
        /// Holds the same object as the TypifiedDate dependency property, so SaveSelection writes
        /// its changes straight into the bound instance.
        /// </summary>
        private TypifiedDate type;

        private string stringDateValue = string.Empty;

        private string columnValue = string.Empty;

       
        /// <summary>
        /// Initializes a new instance of the <see cref="DateControl"/> class.
        /// </summary>
        public DateControl()
        {
            var grid = new Grid();

            WpfUtil.AddGridColumns(
                grid,
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Auto));

            //first the image
            ddlImageType = new ActionTypeImageButton { Width = 24, Height = 24, ToolTip = "Select date type", Category = "DateType" };
            // Runs only after a TypifiedDate has been applied; while type is null, changing the
            // image button changes nothing in the model.
            ddlImageType.ActionTypeChanged += (b, d) =>
                {
                    if (type != null && ddlImageType != null)
                    {
                        //set the actual type
                        type.Type = (TypifiedDateType)ddlImageType.SelectedType;
                        //save the selected value
                        SaveSelection();
                        //update visibility of controls
                        UpdateControlVisibilty();
                        //raise the type changed event
                        OnTypeChanged(EventArgs.Empty);
                    }
                };
            WpfUtil.AddToGrid(ddlImageType, grid, 1 ,0);

            //then the date
            cboCalender = new DatePicker { Height = 24 };
            cboCalender.SelectedDateChanged += ddlDate_SelectedDateChanged;
            WpfUtil.AddToGrid(cboCalender, grid, 0, 0);

            //then the known parameters
            ParameterCombo = new ParameterComboBox { Height = 24, NewParameterType = typeof(DateParameter) };
            ParameterCombo.SelectionChanged += ddlParameter_SelectionChanged;
            WpfUtil.AddToGrid(ParameterCombo, grid, 0, 0);
                                    
            //then the columns
            cboColumns = new ColumnSelector { Height = 24 };
            cboColumns.SelectionChanged += cboColumns_SelectionChanged;
            WpfUtil.AddToGrid(cboColumns, grid, 0, 0);

            Content = grid;
            
        }

        /// <summary>
        /// The register.
        /// </summary>
        public static readonly DependencyProperty TypifiedDateProperty = DependencyProperty.Register(
            "TypifiedDate",
            typeof(TypifiedDate),
            typeof(DateControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TypifiedDateChangedCallback));

        /// <summary>
        /// WPF event handler.
        /// </summary>
        /// <param name="sender">
        /// The sender object.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void ddlDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            dateValue = cboCalender.SelectedDate;

            if (dateValue != null)
            {
                // The chosen date is handed to the parameter combo as the default for a new
                // parameter, always in day/month/year form, e.g. 5 March 2024 becomes
                // "05/03/2024".
                ParameterCombo.NewParameterValue = dateValue.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            else
            {
                ParameterCombo.NewParameterValue = string.Empty;
            }

            // This handler keeps dateValue current even when the calendar is hidden; SaveSelection
            // writes it to the model only in literal mode.
            SaveSelection();
            OnValueChanged(e);          
        }
                
        /// <summary>
        /// WPF event handler.
        /// </summary>
        /// <param name="sender">
        /// The sender object.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void ddlParameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes while parameter mode is not active are ignored, so stringDateValue
            // keeps the value from the last time parameter mode was used. This handler throws if
            // it fires before any TypifiedDate has been applied.
            if (type.Type == TypifiedDateType.IsParameter)
            { 
                stringDateValue = ParameterCombo.SelectedValue;
                SaveSelection();
                OnValueChanged(e);
            }
        }
       
        /// <summary>
        /// WPF event handler.
        /// </summary>
        /// <param name="sender">
        /// The sender object.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void cboColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Column selection changes are ignored outside column mode. As with the parameter
            // handler, type must not be null when this runs.
            if (type.Type == TypifiedDateType.IsColumn)
            {
                columnValue = cboColumns.SelectedValue;
                SaveSelection();
                OnValueChanged(e);
            }
        }

        /// <summary>
        /// This method updated the type date object. based on the currently selected
        /// controls.
        /// </summary>
        private void SaveSelection()
        {
            // is it a none null object.
            if (type != null)
            {
                
                // is it a literal date
                if (type.Type == TypifiedDateType.IsLiteral)
                {
                    // In literal mode only DateValue is written; Value keeps whatever it held
                    // before.
                    type.DateValue = dateValue;
                    return;
                }
                
                // is it a parameter
                if (type.Type == TypifiedDateType.IsParameter)
                {
                    // Parameter and column modes share the single Value field. Switching modes
                    // overwrites it with the new mode's remembered string, or with an empty string
                    // if that mode was never used.
                    type.Value = stringDateValue;
                    return;
                }

                // column name
                type.Value = columnValue;
            }
        }

        /// <summary>
        /// Update controls on the screen.
        /// </summary>
        private void UpdateControlVisibilty()
        {
            // is it a date type.
            if (type.Type == TypifiedDateType.IsLiteral)
            {
                // make date control visible
                WpfUtil.SetVisibility(true, cboCalender);

                // collapse others
                WpfUtil.SetVisibility(
                    false,
                    ParameterCombo,
                    cboColumns);

                //stick some stuff in
                this.cboCalender.SelectedDate = this.dateValue;

                // Returns early so that the other two modes never run for the literal case.
                return;
            }

            //some parameter
            if (type.Type == TypifiedDateType.IsParameter)
            {
                // make Parameter control visible
                WpfUtil.SetVisibility(true, ParameterCombo);

                // collapse others
                WpfUtil.SetVisibility(
                    false,
                    cboCalender,
                    cboColumns);

                
                //remove the event handler so as not to be in conflict with the 
                //parameter changed from outside
                ParameterCombo.SelectionChanged -= ddlParameter_SelectionChanged;

                //set it up
                this.ParameterCombo.Initialize(this.stringDateValue);

                //reinstate handler
                ParameterCombo.SelectionChanged += ddlParameter_SelectionChanged;

                //and we are done
                return;
            }

            //it must by a column
            if (type.Type == TypifiedDateType.IsColumn)
            {
                //make the column control visible
                WpfUtil.SetVisibility(true, cboColumns);

                // collapse others
                WpfUtil.SetVisibility(
                    false,
                    cboCalender,
                    ParameterCombo);

                //finish up
                this.SetUpcboColumns();
            }
        }

        /// <summary>
        /// Sets up the column control with the known column names.
        /// </summary>
        private void SetUpcboColumns()
        {
            //remove the event handler so as not to be in conflict with the 
            //column changed from outside
            cboColumns.SelectionChanged -= cboColumns_SelectionChanged;

            //set it up
            this.cboColumns.SetupWith(this.columnNames, this.columnValue, false);

            //reinstate handler
            cboColumns.SelectionChanged += cboColumns_SelectionChanged;
        }

        /// <summary>
        /// This method validates the active control. based on what is going on.
        /// </summary>
        /// <param name="optionalErrorMessage">The what ever parameter message.</param>
        /// <param name="errorHandler">
        /// The optional error Handler.
        /// </param>
        /// <returns>True if validated. false otherwise.</returns>
        public bool ValidateValue(string optionalErrorMessage, Action errorHandler)
        {
            // type must not be null here. The literal branch ignores the message it builds and
            // passes only true and the handler to the calendar.
            if (type.Type == TypifiedDateType.IsLiteral)
            {
                if (string.IsNullOrEmpty(optionalErrorMessage))
                {
                    optionalErrorMessage = "Date is required";
                }

                return this.cboCalender.ValidateRequired(true, errorHandler);
            }

            if (type.Type == TypifiedDateType.IsParameter)
            {
                if (string.IsNullOrEmpty(optionalErrorMessage))
                {
                    optionalErrorMessage = "Parameter is required";
                }

                return this.ParameterCombo.ValidateRequired(optionalErrorMessage, errorHandler);
            }

            if (string.IsNullOrEmpty(optionalErrorMessage))
            {
                optionalErrorMessage = "Date is required";
            }

            return this.cboColumns.ValidateRequired(optionalErrorMessage, errorHandler);
        }

        /// <summary>
        /// This method focuses the control. based on what is going on.
        /// </summary>
        public void FocusEditor()
        {
            // Nothing is focused until a TypifiedDate has been applied. Any type other than
            // literal or parameter falls through to the column selector.
            if (this.type == null)
            {
                // nowt to focus
                return;
            }

            if (type.Type == TypifiedDateType.IsLiteral)
            {
                this.cboCalender.Focus();
                return;
            }

            if (type.Type == TypifiedDateType.IsParameter)
            {
                this.ParameterCombo.Focus();
                return;;
            }

            this.cboColumns.Focus();
        }

        /// <summary>
        /// Gets or sets the Parameter name.
        /// </summary>
        public string ParameterName { get { return ParameterCombo.NewParameterName; } set { ParameterCombo.NewParameterName = value; } }
        
        /// <summary>
        /// Gets the list of column names.
        /// </summary>
        /// <returns>
        /// The list of column names.
        /// </returns>
        public IEnumerable<string> GetColumnNames()
        {
            return this.columnNames;
        }

        /// <summary>
        /// This method sets up the control with a list of column names.
        /// </summary>
        /// <param name="columns">
        /// The column names.
        /// </param>
        public void SetColumnNames(IEnumerable<string> columns)
        {
            // The names are stored even when column mode is off, so switching to column mode later
            // can fill the selector from them.
            this.columnNames = columns;

            // is it one of those cols controls
            if (this.type != null && type.Type == TypifiedDateType.IsColumn)
            {
                // set it up
                this.SetUpcboColumns();
            }
        }
 
        /// <summary>
        /// Convenience method to save extra calls by the developer. i.e. one call.
        /// </summary>
        /// <param name="theTypifiedDate">The typified date value.</param>
        /// <param name="theMetaData">The set of meta data.</param>
        public void LoadDate(TypifiedDate theTypifiedDate, MetaDataset theMetaData)
        {
            // set it.
            this.TypifiedDate = theTypifiedDate;

            // get the col names for the missing values.
            this.RefreshKnownColumns(theMetaData);
        }

        /// <summary>
        /// Convenience method to save extra calls by the developer. i.e. one call.
        ///
        ///Use this if you know we have column data.
        /// </summary>
        /// <param name="theMetaData">The set of meta data.</param>
        public void RefreshKnownColumns(MetaDataset theMetaData)
        {
            // Does nothing unless both the metadata and a TypifiedDate exist. In column mode the
            // current column value is passed on so GetKnownColumnNames receives it; in the other
            // modes null is passed.
            if (theMetaData != null && this.TypifiedDate != null)
            {
                // get the col names for the missing values.
                this.SetColumnNames(MetaDataset.GetKnownColumnNames(theMetaData, this.TypifiedDate.Type == TypifiedDateType.IsColumn ? this.TypifiedDate.Value : null));
            }
        }

        /// <summary>
        /// This method provides the parm provider we should use..
        /// </summary>
        /// <returns>Gets the parameter provider.</returns>
        public IParameterProvider GetParametersProvider()
        {
            return this.ParameterCombo.ParametersProvider;
        }

        /// <summary>
        /// This method sets up the parameter with a prameting provider..
        /// </summary>
        /// <param name="parameterProvider">Gets the parameter provider.</param>
        public void SetParametersProvider(IParameterProvider parameterProvider)
        {
            ParameterCombo.ParametersProvider = parameterProvider;
        }

        /// <summary>
        /// The register.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void TypifiedDateChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DateControl)d).ApplyTypifiedDate((TypifiedDate)e.NewValue);
        }

        /// <summary>
        /// Dependancy property of the typified date value.
        /// </summary>
        public TypifiedDate TypifiedDate
        {
            get
            {
                return (TypifiedDate)this.GetValue(TypifiedDateProperty);
            }
            set
            {
                this.SetValue(TypifiedDateProperty, value);
            }
        }

        /// <summary>
        /// The typified date callback.
        /// </summary>
        /// <param name="theNewValue">
        /// The the new value.
        /// </param>
        public void ApplyTypifiedDate(TypifiedDate theNewValue)
        {
            // put this away
            this.type = theNewValue;

            // Only the field for the active mode is loaded from the model; the other two keep
            // their previous values so earlier entries survive.
            if (this.type != null)
            {
                // does this element have a form date ?
                if (this.type.Type == TypifiedDateType.IsLiteral)
                {
                    this.dateValue = this.type.DateValue;
                }
                else if (this.type.Type == TypifiedDateType.IsParameter)
                {
                    this.stringDateValue = this.type.Value;
                }
                else
                {
                    this.columnValue = this.type.Value;
                }

                
                // Setting SelectedType here may raise ActionTypeChanged, which writes the locally
                // held values back into the model before the visibility update runs.
                this.ddlImageType.SelectedType = (int)this.type.Type;

                this.UpdateControlVisibilty();

                return;
            }

            // A null date resets the selector to 0 and hides all three editors, leaving only the
            // image button on screen.
            this.ddlImageType.SelectedType = 0;

            // nothing.. hide all the controls.
            WpfUtil.SetVisibility(false, 
                this.cboCalender,
                this.ParameterCombo,
                this.cboColumns);
        }

        #region event handler

        /// <summary>
        /// Event that is fired when the value is changed.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Event that is fired when the date type is changed.
        /// </summary>
        public event EventHandler TypeChanged;

        /// <summary>
        /// This method raises the value changed event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected void OnValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// This method raises the type changed event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected void OnTypeChanged(EventArgs e)
        {
            TypeChanged?.Invoke(this, e);
        }
 
        #endregion
    }
}
