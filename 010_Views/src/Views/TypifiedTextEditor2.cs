/*
 * Edits a TypifiedText that holds either a table name from a database connection (String mode) or
 * a project parameter name (Parameter mode). A type combo box switches between the modes. The
 * table selector and reload button show in String mode and the parameter list in Parameter mode,
 * and these share one grid cell. SetConnector supplies or creates a DataReaderDispatcher, and
 * LoadTablesAsync fills the table list from it. Edits change the held TypifiedText in place and
 * raise TypedTextChanged, and failures surface through ErrorRaised.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;

namespace Views
{
    sealed class TypifiedTextEditor2 : UserControl, IDisposable
    {
        private DbDataConnectorBase connector;
        private DataReaderDispatcher readerDispatcher;
        /// <summary>
        /// True when this control created readerDispatcher itself. Dispose releases only owned
        /// dispatchers and leaves a shared one to its owner.
        /// </summary>
        private bool isReaderDispatcherOwned;
        private TypifiedComboBox innerSelector;
        private TableSelector innerTableSelector;
        private ListSelector innerComboBox;
        private TypifiedButton innerTypeSwitcher;
        private TypifiedText value;
        /// <summary>
        /// Set when a connector arrives while the value is not in String mode, so UpdateEditor
        /// loads the tables once String mode is shown.
        /// </summary>
        private bool preTemplateInit;

        public TypifiedTextEditor2()
        {
            // A default value lets UpdateEditor below read Type before SetTypedText is called.
            this.value = new TypifiedText();
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            this.innerTableSelector = new TableSelector
            {
                Height = 24
            };
            WpfUtil.AddToGrid(this.innerTableSelector, grid, 0, 0, 1, 1);

            this.innerComboBox = new ListSelector
            {
                Height = 24
            };
            // Parameter names are read once, from the current project at construction; without a
            // project the list is not filled here.
            if (AppContext.GetProject() != null)
                this.innerComboBox.SetItems(AppContext.GetProject().Parameters.Names, null);
            // Shares column 0 with the table selector; UpdateEditor keeps only one of them
            // visible.
            WpfUtil.AddToGrid(this.innerComboBox, grid, 0, 0, 1, 1);

            this.innerTypeSwitcher = new TypifiedButton
            {
                Width = 24,
                Height = 24,
                ImageMargin = 2,
                Margin = new Thickness(0),
                Focusable = false
            };
            // The button next to the table selector reloads the table list.
            this.innerTypeSwitcher.Click += (e, v) => this.LoadTablesAsync();
            WpfUtil.AddToGrid(this.innerTypeSwitcher, grid, 1, 0, 1, 1);

            this.innerSelector = new TypifiedComboBox
            {
                Width = 24,
                Height = 24,
                ToolTip = "Input type",
                Margin = new Thickness(0),
                Target = "MorphTypifiedTextViewerIt"
            };
            this.innerSelector.TargetChanged += this.SelectorToggled;
            WpfUtil.AddToGrid(this.innerSelector, grid, 2, 0, 1, 1);

            this.Content = grid;
            this.UpdateEditor();
            // Unloading disposes the owned dispatcher; loading again creates a new one for the
            // same connector.
            this.Unloaded += (e, v) => this.Dispose();
            this.Loaded += (e, v) =>
            {
                // The ownership check skips shared dispatchers, which Dispose never clears.
                if (this.readerDispatcher == null && this.isReaderDispatcherOwned && this.connector != null)
                    this.SetConnector(this.connector, null);
            };
        }

        /// <summary>
        /// Cancels pending reads and then disposes, but only for an owned dispatcher.
        /// isReaderDispatcherOwned stays set so the Loaded handler can recreate it.
        /// </summary>
        public void Dispose()
        {
            if (this.isReaderDispatcherOwned && this.readerDispatcher != null)
            {
                this.readerDispatcher.CancelAll();
                this.readerDispatcher.Dispose();
                this.readerDispatcher = null;
            }
        }

        /// <summary>
        /// Switches the held value's type to the chosen entry and takes the value from the control
        /// of that mode: the selected table name for String, the selected parameter name for
        /// Parameter. Any other tag changes nothing, but the editor is still refreshed and
        /// notified.
        /// </summary>
        void SelectorToggled(object e, EventArgs v)
        {
            if (this.value != null && this.innerSelector != null)
            {
                string tag = this.innerSelector.GetSelectedValue();
                if (tag == "MorphTypifiedTextViewerIt")
                {
                    this.value.Type = TypifiedTextType.String;
                    this.value.Value = this.innerTableSelector.GetSelectedTableName();
                }
                else if (tag == "Parameter")
                {
                    this.value.Type = TypifiedTextType.Parameter;
                    this.value.Value = this.innerComboBox.SelectedValue;
                }
                this.UpdateEditor();
                this.NotifyTypedTextChanged();
            }
        }

        void innerTableSelectorChanged(object e, EventArgs v)
        {
            if (this.value != null)
            {
                this.value.Value = this.innerTableSelector.GetSelectedTableName();
                this.NotifyTypedTextChanged();
            }
        }

        void innerComboSelectionChanged(object e, EventArgs v)
        {
            if (this.value != null)
            {
                this.value.Value = this.innerComboBox.SelectedValue;
                this.NotifyTypedTextChanged();
            }
        }

        /// <summary>
        /// Shows the controls for the current mode. On the first switch into String mode after a
        /// deferred connector, it starts the table load and clears the flag.
        /// </summary>
        void UpdateEditor()
        {
            if (this.value.Type == TypifiedTextType.String)
            {
                WpfUtil.SetVisibility(true, this.innerTableSelector, this.innerTypeSwitcher);
                WpfUtil.SetVisibility(false, this.innerComboBox);
                if (this.preTemplateInit)
                {
                    this.LoadTablesAsync();
                    this.preTemplateInit = false;
                }
            }
            else
            {
                WpfUtil.SetVisibility(true, this.innerComboBox);
                WpfUtil.SetVisibility(false, this.innerTableSelector, this.innerTypeSwitcher);
            }
        }

        #region Public

        /// <summary>
        /// Passes fieldName to the active control's RequireTable or RequireItem, using "Response"
        /// when fieldName is null or empty. A null value gives false without any check.
        /// </summary>
        public bool ApplyFilter(string fieldName)
        {
            if (this.value == null) return false;
            if (string.IsNullOrEmpty(fieldName)) fieldName = "Response";
            return this.value.Type == TypifiedTextType.String
                ? this.innerTableSelector.RequireTable(fieldName, null)
                : this.innerComboBox.RequireItem(fieldName, null);
        }

        public void FocusInput()
        {
            if (this.value != null)
            {
                if (this.value.Type == TypifiedTextType.String)
                    this.innerTableSelector.FocusEditor();
                else
                    this.innerComboBox.Focus();
            }
        }

        public TypifiedText GetTypedText() => this.value;

        /// <summary>
        /// Change handlers are detached while the new value is pushed into the inner controls, so
        /// loading neither writes back into the value nor raises TypedTextChanged. The control of
        /// the inactive mode is cleared. A null value resets the selector to its first entry and
        /// hides all three inputs.
        /// </summary>
        public void SetTypedText(TypifiedText value)
        {
            this.value = value;
            if (this.value != null)
            {
                this.innerSelector.TargetChanged -= this.SelectorToggled;
                this.innerSelector.SetSelectedValue(this.value.Type == TypifiedTextType.String
                    ? "MorphTypifiedTextViewerIt"
                    : "Parameter");
                this.innerSelector.TargetChanged += this.SelectorToggled;
                // Removing the handlers first keeps each one attached only once, however often
                // this runs.
                this.innerTableSelector.SelectedTableChanged -= this.innerTableSelectorChanged;
                this.innerComboBox.SelectionChanged -= this.innerComboSelectionChanged;
                if (this.value.Type == TypifiedTextType.String)
                {
                    this.innerTableSelector.SetSelectedTable(this.value.Value);
                    this.innerComboBox.SelectedIndex = -1;
                }
                else
                {
                    this.innerTableSelector.SetSelectedTable(string.Empty);
                    this.innerComboBox.SelectedValue = this.value.Value;
                }
                this.innerTableSelector.SelectedTableChanged += this.innerTableSelectorChanged;
                this.innerComboBox.SelectionChanged += this.innerComboSelectionChanged;
                this.UpdateEditor();
            }
            else
            {
                this.innerSelector.SelectedIndex = 0;
                WpfUtil.SetVisibility(false, this.innerTableSelector, this.innerTypeSwitcher, this.innerComboBox);
            }
        }

        /// <summary>
        /// Runs only in String mode, and callers cannot await it. The table-change handler is
        /// detached while the list fills, so filling it does not overwrite the value. With no
        /// dispatcher the query is skipped, but TablesLoaded is still raised.
        /// </summary>
        public async void LoadTablesAsync()
        {
            if (this.value == null || this.value.Type != TypifiedTextType.String)
                return;

            this.innerTableSelector.SelectedTableChanged -= this.innerTableSelectorChanged;
            try
            {
                // Cancellation is ignored. Any other exception goes to ErrorRaised, and
                // TablesLoaded is then not raised.
                try
                {
                    if (this.readerDispatcher != null)
                    {
                        this.innerTableSelector.ClearTables();
                        // Cancels earlier reads on this dispatcher before a new request starts.
                        this.readerDispatcher.CancelAll();
                        // Selects the held table name before the list arrives, so it stays shown
                        // during the wait.
                        if (this.value != null && this.value.HasValue)
                            this.innerTableSelector.SelectTable(this.connector.Name, this.connector.IsShared, this.value.Value);
                        this.innerTypeSwitcher.StartSpinning();

                        var tables = await this.readerDispatcher.GetTablesAndViewsAsync();
                        this.innerTableSelector.SelectTables(
                            this.connector.Name,
                            this.connector.IsShared, tables, this.value.Value);
                    }
                    this.OnTablesLoaded(EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    this.ReportError(e.Message);
                }
            }
            finally
            {
                // Runs after success, cancellation or failure, so the spinner always stops.
                // Removing before re-adding leaves exactly one table-change subscription.
                this.innerTypeSwitcher.StopSpinning();
                this.innerTableSelector.SelectedTableChanged -= this.innerTableSelectorChanged;
                this.innerTableSelector.SelectedTableChanged += this.innerTableSelectorChanged;
            }
        }

        /// <summary>
        /// A null dispatcher makes this control create and own one; a failure is reported through
        /// ErrorRaised and leaves no dispatcher. Tables load now only in String mode, otherwise
        /// later.
        /// </summary>
        public void SetConnector(DbDataConnectorBase connector, DataReaderDispatcher dispatcher)
        {
            this.connector = connector;
            if (this.connector != null)
            {
                // Releases a dispatcher owned for the previous connector before it is replaced.
                this.Dispose();
                if (dispatcher == null)
                {
                    try
                    {
                        this.readerDispatcher = new DataReaderDispatcher(this.connector);
                        this.isReaderDispatcherOwned = true;
                    }
                    catch (Exception e)
                    {
                        this.readerDispatcher = null;
                        this.isReaderDispatcherOwned = false;
                        this.ReportError(e.Message);
                    }
                }
                else
                {
                    this.readerDispatcher = dispatcher;
                    this.isReaderDispatcherOwned = false;
                }
                if (this.value != null && this.value.Type == TypifiedTextType.String)
                {
                    this.LoadTablesAsync();
                    this.preTemplateInit = false;
                }
                else
                {
                    // UpdateEditor reads this flag and loads when String mode is next shown.
                    this.preTemplateInit = true;
                }
            }
            else
            {
                // Without a connector, any held table name is passed to the selector with an empty
                // table list; with no value the list is cleared.
                this.Dispose();
                this.readerDispatcher = null;
                this.isReaderDispatcherOwned = false;
                if (this.value != null && this.value.HasValue)
                    this.innerTableSelector.SelectTables(string.Empty, false, new List<DbTable>(), this.value.Value);
                else
                    this.innerTableSelector.ClearTables();
            }
        }

        #endregion
        #region Events

        /// <summary>
        /// Raised after edits from the type selector, table selector or parameter list, but not
        /// while SetTypedText loads a value.
        /// </summary>
        public event EventHandler TypedTextChanged;

        /// <summary>
        /// Raised after each LoadTablesAsync run in String mode that is neither cancelled nor
        /// failed.
        /// </summary>
        public event EventHandler TablesLoaded;

        public event ErrorEventHandler ErrorRaised;

        protected void OnTypedTextChanged(EventArgs e)
        {
            this.TypedTextChanged?.Invoke(this, e);
        }

        protected void NotifyTypedTextChanged()
        {
            this.OnTypedTextChanged(EventArgs.Empty);
        }

        protected void OnTablesLoaded(EventArgs e)
        {
            this.TablesLoaded?.Invoke(this, e);
        }

        #region ErrorRaised event

        protected void OnErrorRaised(ErrorEventArgs e)
        {
            this.ErrorRaised?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the message in ErrorEventArgs for dispatcher creation and table load failures.
        /// </summary>
        protected void ReportError(string errorMessage)
        {
            this.OnErrorRaised(new ErrorEventArgs(errorMessage));
        }

        #endregion

        #endregion
    }
}
