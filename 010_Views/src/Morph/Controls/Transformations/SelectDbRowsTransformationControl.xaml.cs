/*
 * Edits a select-database-rows action through four child controls: a connector picker, a
 * table-name picker, a mapping control that pairs input recordset columns with table columns, and
 * a column list. ShowPropertiesOverride loads the action's stored values into these controls and
 * then calls SetDataConnector, which builds a DataReaderDispatcher for the chosen connector and
 * hands it to the table picker. When a table is selected or the table list loads, ShowColumns
 * fetches that table's columns asynchronously and refreshes the mapping and the column list.
 * GetPropertyChangesOverride records what differs from the action, Apply writes the values back,
 * and after most steps SetAvailabilityOfControls recomputes which labels and controls are visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.Dispatchers;

namespace Morph.Controls.Transformations
{
    internal partial class SelectDbRowsActionControl
    {
        /// <summary>
        /// Reader for the current connector; cancelled and disposed before being replaced when the
        /// connection changes, cancelled and disposed on unload, and null while no usable connector
        /// is selected.
        /// </summary>
        private DataReaderDispatcher _dataReaderDispatcher;

        public SelectDbRowsActionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Direct cast of Action, so a non-SelectDbRowsAction throws InvalidCastException.
        /// </summary>
        public SelectDbRowsAction CastedTransformation
        {
            get { return (SelectDbRowsAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // The prevalidation label shows while the first input is not calculated; the
            // empty-dataset label shows only once it is calculated and found empty.
            WpfUtil.SetVisibility(!CastedTransformation.IsFirstInputCalculated, lblPrevalidation);
            WpfUtil.SetVisibility(CastedTransformation.IsFirstInputCalculated && CastedTransformation.FirstInput.Dataset.IsEmpty, lblEmptyDataset);

            ConnectorSelection.AutoSelectConnector<DbDataConnectorBase>(CastedTransformation.DataConnectorDefinition, true);

            // The handler is detached during Initialize so that loading the stored definition does
            // not run SetDataConnector early; it is called explicitly further down, after the
            // table name and mappings are set.
            ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
            // A clone is edited so that the action keeps its original definition until Apply,
            // which lets GetPropertyChangesOverride compare the two.
            ctlDataConnector.Initialize("Connection", GetProject(), CastedTransformation.DataConnectorDefinition.Clone());
            ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;

            TableName = CastedTransformation.TableName.Clone();

            ctlMatchingColumns.SetHostPanel(Container);
            ctlMatchingColumns.SetSourceMetaDataset(CastedTransformation.FirstInput);
            ctlMatchingColumns.SetSourceName("Recordset");
            // Target columns are seeded from the saved mapping names so the stored pairs can be
            // shown before the table's real columns are fetched.
            ctlMatchingColumns.SetTargetColumns(CastedTransformation.MatchingColumns.Names2.ToList());

            MatchingColumns = CastedTransformation.MatchingColumns.Clone();

            // With no list of available columns, limited mode shows only the stored DbColumnNames;
            // ShowColumns later turns it off and supplies the table's columns.
            ctlColumns.LimitedMode = true;
            ctlColumns.Initialize(null, CastedTransformation.DbColumnNames, true);

            SetDataConnector();

            SetAvailabilityOfControls();
        }

        public override void SetInitialFocus()
        {
            ctlDataConnector.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
            {
                propertyChanges.Edit(nameof(SelectDbRowsAction.DataConnectorDefinition), CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);
            }

            if (!TableName.Equals(CastedTransformation.TableName))
            {
                propertyChanges.Edit(CastedTransformation, nameof(SelectDbRowsAction.TableName), CastedTransformation.TableName, TableName);
            }

            // SequenceEqual is order-sensitive, so the same pairs in a new order count as an edit,
            // whereas the DbColumnNames check below compares them as sets and ignores order.
            if (!MatchingColumns.SequenceEqual(CastedTransformation.MatchingColumns, new NamePairComparer()))
            {
                propertyChanges.Edit(nameof(SelectDbRowsAction.MatchingColumns), CastedTransformation.MatchingColumns, MatchingColumns);
            }

            if (!CollectionUtil.AreSetsEqual(CastedTransformation.DbColumnNames, ctlColumns.SelectedItems))
            {
                propertyChanges.Edit(nameof(SelectDbRowsAction.DbColumnNames), CastedTransformation.DbColumnNames, new StringCollection(ctlColumns.SelectedItems));
            }
        }

        public override void Apply()
        {
            // Cloned again so that later edits in the picker do not reach the stored action.
            CastedTransformation.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedTransformation.TableName = TableName;
            CastedTransformation.MatchingColumns = MatchingColumns;
            CastedTransformation.DbColumnNames = new StringCollection(ctlColumns.SelectedItems);

            ctlDataConnector.SetLastAndRecent(true, true);
        }

        public override bool Validate()
        {
            // Checks run in a fixed order and stop at the first failure, so only the first invalid
            // control reports.
            if (!ctlDataConnector.ValidateRequired(null))
            {
                return false;
            }

            if (!ctlTableName.Validate(null, null))
            {
                return false;
            }

            if (!ctlMatchingColumns.ValidateMappings())
            {
                return false;
            }

            if (!ctlColumns.Validate())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the connector, which is null with a message in lblMessage2 on failure, then cancels
        /// and disposes any old dispatcher before creating a new one. The table picker is then
        /// initialized without awaiting; its ShowTablesSuccess and ShowTablesException events
        /// continue the flow.
        /// </summary>
        private void SetDataConnector()
        {
            var connection = GetDataConnector();

            try
            {
                if (_dataReaderDispatcher != null)
                {
                    _dataReaderDispatcher.CancelAll();
                    _dataReaderDispatcher.Dispose();
                    _dataReaderDispatcher = null;
                }

                if (connection == null)
                {
                    _dataReaderDispatcher = null;
                }
                else
                {
                    lblMessage.Text = string.Empty;
                    _dataReaderDispatcher = new DataReaderDispatcher(connection);
                }
                // The task is discarded rather than awaited; a null connection and a null
                // dispatcher are passed through when no connector is available.
                _ = ctlTableName.InitializeAsync(connection, _dataReaderDispatcher);
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            catch (Exception e)
            {
                lblMessage.ShowError(e, null, null);
            }

            SetAvailabilityOfControls();
        }

        /// <summary>
        /// This method is async void because event handlers call it, and it catches its own
        /// exceptions. CancelAll drops any column fetch still running for a previously selected
        /// table, and that cancellation is swallowed by the OperationCanceledException handler.
        /// </summary>
        private async void ShowColumns()
        {
            try
            {
                if (_dataReaderDispatcher != null)
                {
                    _dataReaderDispatcher.CancelAll();
                    // The table name is resolved against the project parameters; if the resolved
                    // name is empty, the mapping and column controls are left as they were.
                    var tableName = TableName.GetTextValue(GetProject().Parameters);
                    if (!string.IsNullOrEmpty(tableName))
                    {
                        var columns = await _dataReaderDispatcher.GetColumnsAsync(new DbTable(tableName));
                        var columnNames = columns.Select(e => e.Name).ToList();

                        ctlMatchingColumns.SetTargetColumns(columnNames);
                        // Columns are auto-matched only when the action had no saved table and a
                        // table is now set, for example a new action where the user has just
                        // picked one. Otherwise the saved pairs are restored.
                        if (!CastedTransformation.TableName.HasValue && TableName.HasValue)
                        {
                            ctlMatchingColumns.AutoMatchColumns();
                        }
                        else
                        {
                            // This restores the action's stored pairs after the target columns
                            // change, discarding unapplied mapping edits.
                            MatchingColumns = CastedTransformation.MatchingColumns.Clone();
                        }

                        lblMessage.Text = string.Empty;
                        ctlColumns.LimitedMode = false;
                        // The full column list is now available, and the selection starts again
                        // from the action's stored DbColumnNames.
                        ctlColumns.Initialize(columnNames, CastedTransformation.DbColumnNames, true);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            catch (Exception e)
            {
                lblMessage.Text = e.Message;
            }

            SetAvailabilityOfControls();
        }

        public override bool UsesDataConnectors
        {
            get { return true; }
        }

        /// <summary>
        /// Cancels pending reads and releases the dispatcher when the control leaves the visual
        /// tree.
        /// </summary>
        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_dataReaderDispatcher != null)
            {
                _dataReaderDispatcher.CancelAll();
                _dataReaderDispatcher.Dispose();
            }
        }

        private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            SetDataConnector();
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
        {
            lblMessage.Text = "Could not get the shared connections: " + e.GetException()?.Message;
            SetAvailabilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            Container?.Resize();
        }

        private void rsMode_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void ctlTableName_SelectionChanged(object sender, EventArgs e)
        {
            ShowColumns();
        }

        private void ctlTableName_ShowTablesSuccess(object sender, EventArgs e)
        {
            lblMessage.Text = string.Empty;
            ShowColumns();
        }

        private void ctlTableName_ShowTablesException(object sender, global::ExceptionEventArgs e)
        {
            lblMessage.ShowError(e.GetException(), null, null);
            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage2.Text), lblMessage2);

            // The mapping and column controls stay hidden until the table name has a value.
            WpfUtil.SetVisibility(TableName.HasValue, ctlMatchingColumns, tbColumns, ctlColumns);

            Container?.Resize();
        }

        /// <summary>
        /// Reads from and writes to the table picker; the setter starts an asynchronous set and
        /// does not await it.
        /// </summary>
        private TypifiedText TableName
        {
            get { return ctlTableName.GetTypifiedText(); }
            set { _ = ctlTableName.SetTypifiedTextAsync(value); }
        }

        /// <summary>
        /// Returns null and puts the error text in lblMessage2 when the picker cannot produce a
        /// database connector; the finally block refreshes visibility on both paths.
        /// </summary>
        private DbDataConnectorBase GetDataConnector()
        {
            try
            {
                var connection = ctlDataConnector.GetDataConnector<DbDataConnectorBase>();
                lblMessage2.Text = string.Empty;
                return connection;
            }
            catch (Exception e)
            {
                lblMessage2.Text = e.Message;
                return null;
            }
            finally
            {
                SetAvailabilityOfControls();
            }
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.DataConnectorDefinition; }
        }

        /// <summary>
        /// The getter builds a new collection from the current pairs on every read, so callers get
        /// a snapshot rather than a live view.
        /// </summary>
        public MatchingColumnCollection MatchingColumns
        {
            get { return new MatchingColumnCollection(ctlMatchingColumns.GetPairs()); }
            set { ctlMatchingColumns.SetPairs(value); }
        }
    }
}
