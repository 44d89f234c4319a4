using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Workflow.Workspace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Custom <see cref="GroupedComboBox"/> for populating the Available column formats.
    /// </summary>
    internal sealed class ColumnFormatTable : GroupedComboBox
    {
        #region Statics
        /// <summary>
        /// One static event is shared by every instance. Each instance subscribes in its
        /// constructor and unsubscribes on Unloaded, and until then the event keeps it reachable.
        /// </summary>
        private static event EventHandler ColumnStateChanged;
        #endregion

        #region Private Fields
        WorkspaceTableControl m_workspaceTable;
        List<WorkspaceTableColumn> m_workspaceTableColumns;
        /// <summary>
        /// True while BindValues sets SelectedIndex, so that a programmatic selection neither
        /// pushes an undo command nor rebroadcasts.
        /// </summary>
        bool m_isBinding;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor for this custom <see cref="ComboBox"/> entity.
        /// </summary>
        public ColumnFormatTable()
        {
            ItemsSource = ColumnFormatComboBox.FormatNames;
            AddFormatChangedListener(ColumnFormatComboBox_ColumnStateChanged);
            Loaded += ColumnFormatComboBox_Loaded;
            Unloaded += ColumnFormatComboBox_Unloaded;
        }
        #endregion

        #region Public Methods
        public WorkspaceTableControl GetWorkspaceTable()
        {
            return m_workspaceTable;
        }

        /// <summary>
        /// Sets the parent <see cref="WorkspaceTableControl"/> for this custom control.
        /// </summary>
        /// <param name="parent">An instance of a <see cref="WorkspaceTableControl"/>, which is the parent of this custom control.</param>
        public void SetWorkspaceTable(WorkspaceTableControl parent)
        {
            m_workspaceTable = parent;
        }

        public static void AddFormatChangedListener(EventHandler handler)
        {
            ColumnStateChanged += handler;
        }

        public static void RemoveFormatChangedListener(EventHandler handler)
        {
            ColumnStateChanged -= handler;
        }

        public static void RaiseFormatChanged(object sender, EventArgs e)
        {
            ColumnStateChanged?.Invoke(sender, e);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Overrides the <see cref="Selector"/> method firing on selection change.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Cascade the changes to any relevant DropDown instances
            if (!m_isBinding) OnColumnFormatComboBoxSelectionChanged();
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Called when this <see cref="ColumnFormatTable"/> is loaded, also after an unload; re-subscribes it (removing first keeps
        /// a single subscription) and rebinds, so changes made while it was unloaded show.
        /// </summary>
        private void ColumnFormatComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            RemoveFormatChangedListener(ColumnFormatComboBox_ColumnStateChanged);
            AddFormatChangedListener(ColumnFormatComboBox_ColumnStateChanged);
            BindValues();
        }

        /// <summary>
        /// Called when this <see cref="ColumnFormatTable"/> is unloaded; simply removes it from the <see cref="ColumnStateChanged"/> collection of 
        /// event subscribers.
        /// </summary>
        /// <param name="sender">The object that triggered the event, which must not be null.</param>
        /// <param name="e">Event args, which may be null or lack any specific information, so can generally be ignored.</param>
        private void ColumnFormatComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            RemoveFormatChangedListener(ColumnFormatComboBox_ColumnStateChanged);
        }

        /// <summary>
        /// Called when the <see cref="ColumnStateChanged"/> event is triggered; simply forwards on to the <see cref="BindValues"/> method, ensuring that the value 
        /// of this <see cref="ColumnFormatTable"/> instance is kept up-to-date and in sync with others.
        /// </summary>
        /// <param name="sender">The object that triggered the event, which must not be null.</param>
        /// <param name="e">Event args, which may be null or lack any specific information, so can generally be ignored.</param>
        private void ColumnFormatComboBox_ColumnStateChanged(object sender, EventArgs e)
        {
            // Ignore this instance's own broadcast, because its selection already holds the new
            // format.
            if (sender == this) return;
            BindValues();
        }

        /// <summary>
        /// Called by the <see cref="OnSelectionChanged"/> method after a change in the UI, so that any changes can be reflected in the underlying
        /// column formats. The property changes are pushed as an undoable <see cref="NavigationCommand"/>.
        /// </summary>
        private void OnColumnFormatComboBoxSelectionChanged()
        {
            // With null or empty columns, or no table set, a user selection changes nothing.
            if (!VerifyState() || GetWorkspaceTable() == null) return;
            // SelectedIndex is cast straight to ColumnFormat, so the order of
            // AvailableColumnFormats must match the enum's values.
            var format = (ColumnFormat)SelectedIndex;

            // An undo entry is pushed only if some column differs. It then records every column,
            // including ones already in the format, so undo restores all of them.
            if (m_workspaceTableColumns.Any(x => x.Format != format))
            {
                var changes = new NamedItemCollection();
                foreach (var column in m_workspaceTableColumns)
                {
                    changes.Add(new PropertyBinding(column, ResourceStrings.ResolveString(548615341), column.Format, format));
                }
                UndoRedoManager.Push(new NavigationCommand(changes, null));
            }

            // Formats are assigned after the undo push. The work area is then notified, and the
            // other instances are notified last so they rebind to committed values.
            m_workspaceTableColumns.ForEach(x => x.Format = format);

            GetWorkspaceTable().WorkArea.HandleColumnFormatChanged(m_workspaceTableColumns.Select(x => x.MetaColumn));

            // Fire the event so that any interested parties can subscribe to it and be notified
            RaiseFormatChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the <see cref="Columns"/> property is set, to ensure that the SelectedValue in this 
        /// DropDown is kept in sync
        /// </summary>
        private void BindValues()
        {
            if (!VerifyState()) return;

            m_isBinding = true;

            // Example: formats [Date, Date] select Date's index, while [Date, Text] give -1 (no
            // selection).
            if (m_workspaceTableColumns.All(x => x.Format == m_workspaceTableColumns[0].Format))
            {
                SelectedIndex = (int)m_workspaceTableColumns[0].Format;
            }
            else
            {
                // Display nothing, since not all columns are in the same format state. This will save the user from committing an action (for instance, 
                // converting to a date when some columns are already in state) on invalid state, resulting in some computing and rendering errors.
                SelectedIndex = -1;
            }

            m_isBinding = false;
        }

        /// <summary>
        /// Called internally to ensure this <see cref="ColumnFormatTable"/> is in a valid state (that the set of values to be bound is not null 
        /// or empty).
        /// </summary>
        /// <returns></returns>
        private bool VerifyState()
        {
            return !CollectionUtil.IsListNullOrEmpty(m_workspaceTableColumns);
        }
        #endregion

        #region Public Props
        /// <summary>
        /// Referenced public property to the <see cref="m_workspaceTableColumns"/> value.
        /// </summary>
        public List<WorkspaceTableColumn> Columns
        {
            get { return m_workspaceTableColumns; }
            set
            {
                m_workspaceTableColumns = value;
                // Setting the list rebinds at once. A null or empty list leaves the current
                // selection as it is.
                BindValues();
            }
        }
        #endregion
    }
}
