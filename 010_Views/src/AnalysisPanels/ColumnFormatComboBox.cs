/*
 * Shows and edits the format shared by a list of workspace table columns. Setting Columns syncs
 * the dropdown: it selects the common format, or nothing when the formats differ. When the user
 * picks a format, it writes that format to every column. If any column changes, it first posts a
 * change notice to the EventBus. It then tells the work area and raises a static event shared by
 * all instances, so other dropdowns resync. The _isHandlingSelectionChanged flag keeps selection
 * changes made during a resync from writing back to the model.
 */
using System;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;
using Morph.Workflow.Workspace;

// ReSharper disable once CheckNamespace
namespace AnalysisPanels
{
    sealed class ColumnFormatComboBox :
        FormatSelectorBase
    {
        #region  Members

        /// <summary>
        /// Stays null until SetWorkspaceTableControl is called, and while it is null
        /// UpdateWorkspaceModel does nothing.
        /// </summary>
        private WorkspaceTableControl _tblCtl;
        /// <summary>
        /// True only while ValidateColumns sets SelectedIndex, so that OnSelectionChanged can tell
        /// a resync apart from a user choice.
        /// </summary>
        private bool _isHandlingSelectionChanged;
        private List<WorkspaceTableColumn> _columns;
        /// <summary>
        /// Static, so one handler list is shared by every instance, and each instance adds its own
        /// handler to it.
        /// </summary>
        static EventHandler _columnSelectionChanged;
        #endregion

        public ColumnFormatComboBox()
        {
            ItemsSource = FormatItemSource.ItemSource;
            AddColumnsChangedHandler(
                HandleColumnFormatViewSelectionChanged);

            // Re-register on load so a dropdown loaded again receives changes; removing first keeps
            // exactly one registration.
            Loaded += (sender, e) =>
            {
                RemoveColumnsChangedHandler(
                    HandleColumnFormatViewSelectionChanged);
                AddColumnsChangedHandler(
                    HandleColumnFormatViewSelectionChanged);
                ValidateColumns();
            };

            // Removing on unload stops the shared static list from calling a dropdown that is no
            // longer shown.
            Unloaded += (sender, e) =>
            {
                RemoveColumnsChangedHandler(
                    HandleColumnFormatViewSelectionChanged);
            };
        }
        public WorkspaceTableControl GetWorkspaceTableControl()
        {
            return _tblCtl;
        }

        public void SetWorkspaceTableControl(WorkspaceTableControl tblCtl)
        {
            _tblCtl = tblCtl;
        }

        #region  Selection

        protected override void OnSelectionChanged(
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skipping during a resync means a programmatic selection neither rewrites the columns
            // nor raises the shared event again, which would otherwise make instances trigger each
            // other.
            if (!_isHandlingSelectionChanged)
            {
                UpdateWorkspaceModel();
            }
            base.OnSelectionChanged(e);
        }
        private void HandleColumnFormatViewSelectionChanged(object sender,
            EventArgs e)
        {
            // Events raised by this instance are ignored, because its own selection already
            // matches what it just wrote.
            if (!ReferenceEquals(sender, this))
            {
                ValidateColumns();
            }
        }

        private void ValidateColumns()
        {
            if (!IsColumnSet())
            {
                return;
            }
            // Only change selection if all selected columns have the same format.
            _isHandlingSelectionChanged = true;
            if (_columns.All(column =>
                column.Format == _columns[0].Format))
            {
                // The enum value is used directly as the item index, so the items must follow enum
                // order; for example, format value 2 selects the third item.
                SelectedIndex = (int)_columns[0].Format;
            }
            else
            {
                // For example, two columns with formats 0 and 1 clear the selection instead of
                // showing either one.
                SelectedIndex = -1;
            }
            _isHandlingSelectionChanged = false;
        }

        private void UpdateWorkspaceModel()
        {
            if (!IsColumnSet() || GetWorkspaceTableControl() == null)
            {
                return;
            }
            // Maps the index back to a ColumnFormat using the same enum order that ValidateColumns
            // relies on.
            var format = (ColumnFormat)SelectedIndex;

            // Create undo point if any changes are needed.
            if (_columns.Any(column => column.Format != format))
            {
                // Records one change per column with its old and new format, including columns
                // that already have the new format.
                var columnInfo = new ColumnChangeList();
                foreach (WorkspaceTableColumn column in _columns)
                {
                    columnInfo.Add(new ColumnFormatChange(
                        column,
                        StringResources.GetString(930967667),
                        column.Format,
                        format));
                }
                EventBus.AddCommand(new ColumnChangeNotice(
                    columnInfo,
                    null));
            }
            // Runs whether or not a notice was posted, so the columns always end up with the
            // selected format.
            _columns.ForEach(column => column.Format = format);
            // Passes the underlying meta columns so the work area can react to the new formats.
            GetWorkspaceTableControl().WorkArea.HandleColumnFormatChanged(
                _columns.Select(column => column.MetaColumn));
            // Raised with this instance as sender, so its own handler skips it while the other
            // dropdowns revalidate.
            RaiseColumnsChanged(this, EventArgs.Empty);
        }
        #endregion
        #region  Properties

        public List<WorkspaceTableColumn> Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                ValidateColumns();
            }
        }

        private bool IsColumnSet()
        {
            return !CollectionUtil.IsListNullOrEmpty(_columns);
        }
        #endregion

        #region  Custom events

        /// <summary>
        /// Adds without a lock. It combines the current delegate with the new handler and stores
        /// the result only if the field still holds the value it read; otherwise it retries with
        /// the newer value.
        /// </summary>
        public static void AddColumnsChangedHandler(EventHandler value)
        {
            EventHandler prevHandler;
            EventHandler newHandler = _columnSelectionChanged;
            do
            {
                prevHandler = newHandler;
                EventHandler newValue = (EventHandler)Delegate.Combine(prevHandler, value);
                newHandler = System.Threading.Interlocked.CompareExchange(ref _columnSelectionChanged,
                    newValue, prevHandler);
            } while (!ReferenceEquals(newHandler, prevHandler));
        }

        /// <summary>
        /// Uses the same retry loop as the add method; removing a handler that is not registered
        /// leaves the list unchanged.
        /// </summary>
        public static void RemoveColumnsChangedHandler(EventHandler value)
        {
            EventHandler prevHandler;
            EventHandler newHandler = _columnSelectionChanged;
            do
            {
                prevHandler = newHandler;
                EventHandler newValue = (EventHandler)Delegate.Remove(prevHandler, value);
                newHandler = System.Threading.Interlocked.CompareExchange(ref _columnSelectionChanged,
                    newValue, prevHandler);
            } while (!ReferenceEquals(newHandler, prevHandler));
        }

        public static void RaiseColumnsChanged(object sender, EventArgs e)
        {
            // With no handlers registered the field is null and nothing is called.
            _columnSelectionChanged?.Invoke(sender, e);
        }
        #endregion
    }
}
