/*
 * Edits a TypifiedText whose value is either a table name picked in a data field control
 * (expression mode) or a value picked in a parameter combo (label mode); the two controls share
 * one grid cell and Init shows only the one for the current type. SetTypifiedText loads a value
 * into the controls, while user edits are written back into that same instance and raise
 * ValueChanged. SetDataConnector supplies the data source and dispatcher, and RefreshTablesAsync
 * loads tables and views through it, raising TablesLoaded; failures surface through the Error
 * event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.Parameters;
using Morph.DataDrivers.Database;
using Morph.CSContracts.Util;

#pragma warning disable 1591, 1573, 0169

namespace Views
{
    internal sealed class TypifiedTextEditor : UserControl, System.IDisposable
    {
        private DbDataConnectorBase _DataField_DataSource;

        private DataReaderDispatcher _DataReaderDispatcher;

        /// <summary>
        /// Marks a dispatcher this control created and so must dispose; a dispatcher passed into
        /// SetDataConnector is left to its supplier.
        /// </summary>
        private bool _LocalDataReaderDispatcher;

        private ComboPicker _ParameterButtonSwitchType;

        private DataFieldControl _DataFieldControlExpression;

        private ParameterComboBox _ParameterComboBox;

        private RefreshButton _ParameterButtonToggleExpression;

        public event EventHandler ValueChanged;

        public event EventHandler TablesLoaded;

        public event ErrorEventHandler Error;

        /// <summary>
        /// Set when a data source arrives while the text is not an expression, so that Init loads
        /// the tables once the type switches to expression.
        /// </summary>
        private bool _RefreshDataFieldsWhenLoaded;

        /// <summary>
        /// Starts as a fresh TypifiedText so Init in the constructor has a type to read;
        /// SetTypifiedText may replace it, including with null.
        /// </summary>
        private TypifiedText _TypifiedText = new TypifiedText();

        public TypifiedTextEditor()
        {
            Grid grid = new Grid();
            // One star column for the editing control and two auto columns for the refresh and
            // type buttons.
            WpfUtil.AddGridColumns(grid, new System.Windows.GridLength(1.0, GridUnitType.Star), GridLength.Auto, GridLength.Auto);

            _DataFieldControlExpression = new DataFieldControl { Height = 24.0 };
            WpfUtil.AddToGrid(_DataFieldControlExpression, grid, 0, 0);

            _ParameterComboBox = new ParameterComboBox { Height = 24.0 };
            // Only initialized when a default application instance exists.
            if (AppServices.GetDefault() != null)
            {
                _ParameterComboBox.Initialize(null);
            }

            // Placed in the same cell as the data field control; Init hides whichever one does not
            // match the type.
            WpfUtil.AddToGrid(_ParameterComboBox, grid, 0, 0);

            _ParameterButtonToggleExpression = new RefreshButton()
            {
                Width = 24.0,
                Height = 24.0,
                ImageMargin = 2.0,
                Margin = new Thickness(0.0),
                Focusable = false
            };

            _ParameterButtonToggleExpression.Click += this.OnRefreshButtonClick;
            WpfUtil.AddToGrid(_ParameterButtonToggleExpression, grid, 1, 0);

            _ParameterButtonSwitchType = new ComboPicker
            {
                Width = 24.0,
                Height = 24.0,
                ToolTip = Literals.L800,
                Margin = new Thickness(0.0),
                SelectedValue = Literals.L801
            };

            _ParameterButtonSwitchType.DropDownClosed += this.OnButtonStateChoiceMade;
            WpfUtil.AddToGrid(_ParameterButtonSwitchType, grid, 2, 0);

            this.Content = grid;
            // Shows the controls for the initial TypifiedText's type.
            this.Init();

            // Subscribe to the fields unloaded event
            this.Unloaded += OnUnloaded;
        }

        // Clean up any open data readers
        public void Dispose()
        {
            // Only a dispatcher created here is cancelled and disposed; the local flag is left as
            // it is, so RefreshTablesAsync can later build a new one from the data source.
            if (_LocalDataReaderDispatcher && _DataReaderDispatcher != null)
            {
                _DataReaderDispatcher.CancelAll();
                _DataReaderDispatcher.Dispose();
                _DataReaderDispatcher = null;
            }
        }

        /// <summary>
        /// Unloading releases the local dispatcher, so a later refresh relies on RefreshTablesAsync
        /// rebuilding it.
        /// </summary>
        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Dispose();
        }

        private void OnRefreshButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.RefreshTablesAsync();
        }

        /// <summary>
        /// Changing the type takes the value from the control for the new type, e.g. switching to
        /// expression adopts the data field control's current table name, then shows the right
        /// control and raises ValueChanged. Any other picker text leaves the type unchanged but
        /// still reruns Init and raises the event.
        /// </summary>
        private void OnButtonStateChoiceMade(object sender, EventArgs e)
        {
            if (_TypifiedText == null || _ParameterButtonSwitchType == null)
            {
                return;
            }

            string tag = _ParameterButtonSwitchType.GetSelectedText();
            if (tag == Literals.L802)
            {
                _TypifiedText.Type = TypifiedTextType.Expression;
                _TypifiedText.Value = _DataFieldControlExpression.GetSelectedTableName();
            }
            else if (tag == Literals.L803)
            {
                _TypifiedText.Type = TypifiedTextType.LabelExpression;
                _TypifiedText.Value = _ParameterComboBox.SelectedValue;
            }

            this.Init();
            this.Changed();
        }

        private void OnDataFieldControlExpressionTextChanged(object sender, EventArgs e)
        {
            if (_TypifiedText == null)
            {
                return;
            }

            _TypifiedText.Value = _DataFieldControlExpression.GetSelectedTableName();
            this.Changed();
        }

        private void OnDataFieldComboControlExpressionSelectionChanged(object sender, EventArgs e)
        {
            if (_TypifiedText == null)
            {
                return;
            }

            _TypifiedText.Value = _ParameterComboBox.SelectedValue;
            this.Changed();
        }

        private void Init()
        {
            if (_TypifiedText.Type == TypifiedTextType.Expression)
            {
                WpfUtil.SetVisibility(true, _DataFieldControlExpression, _ParameterButtonToggleExpression);
                WpfUtil.SetVisibility(false, _ParameterComboBox);
                // A refresh deferred by SetDataConnector runs once, the first time expression mode
                // is shown.
                if (_RefreshDataFieldsWhenLoaded)
                {
                    this.RefreshTablesAsync();
                    _RefreshDataFieldsWhenLoaded = false;
                }
            }
            else
            {
                WpfUtil.SetVisibility(true, _ParameterComboBox);
                WpfUtil.SetVisibility(false, _DataFieldControlExpression);
                WpfUtil.SetVisibility(false, _ParameterButtonToggleExpression);
            }
        }

        public bool TryInsertParameter(string autocompleteSetName, System.Action closeAction)
        {
            if (_TypifiedText == null)
            {
                return false;
            }

            // A null or empty set name falls back to a fixed default; the result is whatever the
            // active control's MakeVisible returns.
            string name = String.IsNullOrEmpty(autocompleteSetName) ? Literals.L804 : autocompleteSetName;
            if (_TypifiedText.Type == TypifiedTextType.Expression)
            {
                return _DataFieldControlExpression.MakeVisible(name, closeAction);
            }

            return _ParameterComboBox.MakeVisible(name, closeAction);
        }

        public void ClearSelection()
        {
            if (_TypifiedText == null)
            {
                return;
            }

            if (_TypifiedText.Type == TypifiedTextType.Expression)
            {
                _DataFieldControlExpression.MakeInvisible();
            }
            else
            {
                _ParameterComboBox.MakeInvisible();
            }
        }

        public TypifiedText GetTypifiedText()
        {
            return _TypifiedText;
        }

        public void SetTypifiedText(TypifiedText express)
        {
            _TypifiedText = express;
            if (_TypifiedText != null)
            {
                // The picker's handler is detached while it is set in code, so selecting the text
                // does not run OnButtonStateChoiceMade and overwrite the new value.
                _ParameterButtonSwitchType.DropDownClosed -= this.OnButtonStateChoiceMade;
                _ParameterButtonSwitchType.SelectByText(_TypifiedText.Type == TypifiedTextType.Expression ? Literals.L802 : Literals.L803);
                _ParameterButtonSwitchType.DropDownClosed += this.OnButtonStateChoiceMade;

                // Both controls' change handlers are also detached while loading, so filling them
                // raises no ValueChanged; they are reattached afterwards.
                _DataFieldControlExpression.TextChanged -= this.OnDataFieldControlExpressionTextChanged;
                _ParameterComboBox.RemoveSelectionChangedHandler(this.OnDataFieldComboControlExpressionSelectionChanged);

                // The active control gets the value and the inactive one is blanked: index -1 in
                // the combo, an empty table name in the data field control.
                if (_TypifiedText.Type == TypifiedTextType.Expression)
                {
                    _DataFieldControlExpression.SetSelectedTableName(_TypifiedText.Value);
                    _ParameterComboBox.SetSelectedIndex(-1);
                }
                else
                {
                    _DataFieldControlExpression.SetSelectedTableName(String.Empty);
                    _ParameterComboBox.SelectedValue = _TypifiedText.Value;
                }

                _DataFieldControlExpression.TextChanged += this.OnDataFieldControlExpressionTextChanged;
                _ParameterComboBox.AddSelectionChangedHandler(this.OnDataFieldComboControlExpressionSelectionChanged);

                Init();
                return;
            }

            // A null value selects the first picker entry and hides all three editing controls.
            _ParameterButtonSwitchType.SelectedIndex = 0;
            WpfUtil.SetVisibility(false, _DataFieldControlExpression, _ParameterButtonToggleExpression, _ParameterComboBox);
        }

        /// <summary>
        /// In label mode the table is built from the text's value resolved against the default
        /// application parameters, or is null when there is no value.
        /// </summary>
        public DbTable GetDbTable()
        {
            if (_TypifiedText.Type == TypifiedTextType.Expression)
            {
                return _DataFieldControlExpression.GetDataTable();
            }
            else
            {
                if (_TypifiedText.HasValue)
                {
                    return new DbTable(_TypifiedText.GetTextValue(AppServices.GetDefault().Parameters));
                }

                return null;
            }
        }

        public void SetDataConnector(DbDataConnectorBase dataSource, DataReaderDispatcher aliveDataReaderDispatcher)
        {
            // Disposes any dispatcher created earlier before replacing it, then resets both fields
            // so only a successful construction below marks a dispatcher as local.
            this.Dispose();
            _DataReaderDispatcher = null;
            _LocalDataReaderDispatcher = false;
            _DataField_DataSource = dataSource;
            if (_DataField_DataSource != null)
            {
                if (aliveDataReaderDispatcher == null)
                {
                    try
                    {
                        _DataReaderDispatcher = new DataReaderDispatcher(_DataField_DataSource);
                        _LocalDataReaderDispatcher = true;
                    }
                    catch (Exception ex)
                    {
                        // A dispatcher that fails to construct is reported through Error and
                        // leaves the editor without one.
                        _DataReaderDispatcher = null;
                        _LocalDataReaderDispatcher = false;
                        this.ReportException(ex);
                    }
                }
                else
                {
                    // A supplied dispatcher is used but not owned, so Dispose leaves it open.
                    _DataReaderDispatcher = aliveDataReaderDispatcher;
                    _LocalDataReaderDispatcher = false;
                }

                // Tables load now only in expression mode; otherwise the flag defers the load to
                // Init.
                if (_TypifiedText != null && _TypifiedText.Type == TypifiedTextType.Expression)
                {
                    this.RefreshTablesAsync();
                    _RefreshDataFieldsWhenLoaded = false;
                }
                else
                {
                    _RefreshDataFieldsWhenLoaded = true;
                }
            }
            else
            {
                // Without a data source the stored table name is still shown, against an empty
                // table list, or else the control is cleared.
                if (_TypifiedText != null && _TypifiedText.HasValue)
                {
                    _DataFieldControlExpression.SelectTables(String.Empty, false, new List<DbTable>(), _TypifiedText.Value);
                }
                else
                {
                    _DataFieldControlExpression.Clear();
                }
            }
        }

        /// <summary>
        /// Async void: the caller cannot await it, so exceptions from the load are handled inside
        /// and reported through Error, with cancellations ignored.
        /// </summary>
        public async void RefreshTablesAsync()
        {
            if (_TypifiedText == null || _TypifiedText.Type != TypifiedTextType.Expression)
            {
                return;
            }

            // The text handler is detached so clearing and filling the control do not write back
            // into the TypifiedText or raise ValueChanged.
            _DataFieldControlExpression.TextChanged -= this.OnDataFieldControlExpressionTextChanged;

            try
            {
                try
                {
                    // Rebuilds a local dispatcher that Dispose released, e.g. after the control
                    // was unloaded.
                    if (_DataReaderDispatcher == null && _LocalDataReaderDispatcher && _DataField_DataSource != null)
                    {
                        _DataReaderDispatcher = new DataReaderDispatcher(_DataField_DataSource);
                    }

                    if (_DataReaderDispatcher != null)
                    {
                        _DataFieldControlExpression.Clear();

                        // Cancel any running data reader inits
                        _DataReaderDispatcher.CancelAll();

                        // The saved table name is selected before the load so it shows while the
                        // list is fetched.
                        if (_TypifiedText != null && _TypifiedText.HasValue)
                        {
                            _DataFieldControlExpression.SelectTable(_DataField_DataSource.Name, _DataField_DataSource.IsShared, _TypifiedText.Value);
                        }

                        // The refresh button blinks while the load runs; the finally block stops
                        // it on every path.
                        _ParameterButtonToggleExpression.StartBlinking();

                        var tableNodes = await _DataReaderDispatcher.GetTablesAndViewsAsync();
                        _DataFieldControlExpression.SelectTables(_DataField_DataSource.Name, _DataField_DataSource.IsShared, tableNodes, _TypifiedText.Value);
                    }

                    // TablesLoaded is raised even when no dispatcher was available, but not after
                    // a failure or cancellation.
                    this.RaiseTablesLoaded(EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    this.ReportException(ex);
                }
            }
            finally
            {
                // Removing before adding leaves exactly one subscription, even if the handler was
                // already attached.
                _ParameterButtonToggleExpression.StopBlinking();
                _DataFieldControlExpression.TextChanged -= this.OnDataFieldControlExpressionTextChanged;
                _DataFieldControlExpression.TextChanged += this.OnDataFieldControlExpressionTextChanged;
            }
        }

        private void RaiseTablesLoaded(EventArgs e)
        {
            if (this.TablesLoaded != null)
            {
                this.TablesLoaded(this, e);
            }
        }

        private void OnChanged(EventArgs e)
        {
            // Raise expression changed event
            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, e);
            }
        }

        private void Changed()
        {
            this.OnChanged(EventArgs.Empty);
        }

        private void RaiseError(ErrorEventArgs e)
        {
            // Raise exception event
            if (this.Error != null)
            {
                this.Error(this, e);
            }
        }

        /// <summary>
        /// Wraps an exception in ErrorEventArgs and raises Error; with no subscriber it is dropped.
        /// </summary>
        private void ReportException(Exception e)
        {
            this.RaiseError(new ErrorEventArgs(e));
        }
    }
}
