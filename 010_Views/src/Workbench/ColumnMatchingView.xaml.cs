/*
 * Edits a list of rows, each pairing a database column with either an input column name or a
 * custom value, shown in MatchingList with a MatchingDbColumnCollection as its items source. When
 * the list finishes generating row containers, each row's two pickers are filled from the source
 * and target name lists, falling back to the row's own current value when a list is empty. A
 * choice on one side of a row fills the other side when the chosen name exists in the other list.
 * Selection changes, radio clicks, adds and removes raise the changed event. Callers set both name
 * lists before ApplyMatches rebuilds the rows from them, and run Validate before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Workbench
{
    internal sealed partial class ColumnMatchingView : UserControl
    {
        #region Fields

        /// <summary>
        /// Used only to ask for a transform column resize after a row is added or removed; a null
        /// host is tolerated there.
        /// </summary>
        private MatchingHost host;
        /// <summary>
        /// Multicast delegate behind the changed event, replaced through compare-exchange loops in
        /// the add and remove methods.
        /// </summary>
        private EventHandler ev;
        
        /// <summary>
        /// Names offered by each row's database column picker, and the upper bound for the row
        /// count in UpdateSaveButton. The pickers read this list only when row containers are
        /// generated, so setting it does not refill rows already shown.
        /// </summary>
        private List<string> sourceNames = new List<string>();

        /// <summary>
        /// Names offered by each row's input column picker, and the list that a database column
        /// choice is matched against.
        /// </summary>
        private List<string> targetNames = new List<string>();

        #endregion

        #region Constructors

        public ColumnMatchingView()
        {
            InitializeComponent();

            // The status handler fills the pickers once rows exist, and the collection handler
            // keeps the save button current as rows are added or removed.
            MatchingList.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGeneratorStatusChanged);
            ((System.Collections.Specialized.INotifyCollectionChanged)MatchingList.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(MatchingList_CollectionChanged);
        }

        #endregion

        #region public accessors

        public MatchingHost GetHost()
        {
            return host;
        }

        public void SetHost(MatchingHost value)
        {
            host = value;
        }

        public List<string> GetSourceNames()
        {
            return sourceNames;
        }

        public void SetSourceNames(List<string> value)
        {
            sourceNames = value;
        }

        public List<string> GetTargetNames()
        {
            return targetNames;
        }

        public void SetTargetNames(List<string> value)
        {
            targetNames = value;
        }

        #endregion

        /// <summary>
        /// Acts only once status reaches ContainersGenerated, then refills every row. For example,
        /// with no source names and a row whose DbColumnName is "Id", the picker offers just "Id",
        /// so the existing value stays selectable. With no target names, a row holding column name
        /// "Amount" gets a list containing only "Amount", and a custom value row gets no list.
        /// </summary>
        private void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (MatchingList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (var dbColumnObj in MatchingList.Items)
                {
                    var dbColumn = (MatchingDbColumn)dbColumnObj;

                    var dbColumnComboBox = WpfUtil.FindItemControl<MatchFieldsDataDrivenColumn>(MatchingList, dbColumn, "DbLookupComboBox");
                        if (!CollectionUtil.IsListNullOrEmpty(GetSourceNames()))
                        {
                            dbColumnComboBox.SetItemsSource(GetSourceNames(), dbColumn.DbColumnName, false);
                        }
                        else
                        {
                            dbColumnComboBox.SetItemsSource(new string[] { dbColumn.DbColumnName }, dbColumn.DbColumnName, false);
                        }

                    
                    var columnNameOrValueComboBox = WpfUtil.FindItemControl<RemoteFolderPathBox>(MatchingList, dbColumn, "ColumnNameOrValueComboBox");

                    if (!CollectionUtil.IsListNullOrEmpty(GetTargetNames()))
                    {
                        columnNameOrValueComboBox.SetColumnNames(GetTargetNames());
                    }
                    else if (dbColumn.ColumnNameOrValue.Type == TypifiedTextType.ColumnName)
                    {
                        columnNameOrValueComboBox.SetColumnNames(new string[] { dbColumn.ColumnNameOrValue.Value });
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only when rows exist, source names exist and there are fewer rows than source
        /// names. With 3 source names, 2 rows enable it and 3 rows disable it.
        /// </summary>
        public void UpdateSaveButton()
        {
            SaveButton.IsEnabled =
                GetMatchingColumns() != null
                && CollectionUtil.IsListNullOrEmpty(GetSourceNames()) == false
                && GetMatchingColumns().Count < GetSourceNames().Count();
        }

        /// <summary>
        /// Only Add and Remove are handled; replacing the whole items source is covered because
        /// SetMatchingColumns updates the button itself.
        /// </summary>
        private void MatchingList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (HelperUtil.IsOneOf(e.Action, System.Collections.Specialized.NotifyCollectionChangedAction.Add, System.Collections.Specialized.NotifyCollectionChangedAction.Remove))
            {
                UpdateSaveButton();
            }
        }
        
        /// <summary>
        /// The database column was picked. If the row's input side is a column name that is still
        /// empty and the target names contain the database name, ignoring case, the input side
        /// takes the database spelling. For example, picking "CustomerId" when the target names
        /// hold "customerid" sets the input value to "CustomerId". The radio states are then
        /// refreshed; the null-conditional call tolerates a row without that control.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dbColumn = (MatchingDbColumn)((ColumnPicker)sender).Tag;

            if (dbColumn.ColumnNameOrValue.Type == TypifiedTextType.ColumnName
                && dbColumn.ColumnNameOrValue.HasValue == false
                && CollectionUtil.IsListNullOrEmpty(GetTargetNames()) == false
                && string.IsNullOrEmpty(dbColumn.DbColumnName) == false
                && GetTargetNames().Contains(dbColumn.DbColumnName, StringComparer.InvariantCultureIgnoreCase))
            {
                dbColumn.ColumnNameOrValue.Value = dbColumn.DbColumnName;
                WpfUtil.FindItemControl<RemoteFolderPathBox>(MatchingList, dbColumn, "ColumnNameOrValueComboBox")?.SetRadioButtonStates();
            }

            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// This is the reverse of the selection handler: a row that has an input column name but no
        /// database column gets that name selected in its database picker, if the source names
        /// contain it, ignoring case.
        /// </summary>
        private void RadioButton_Clicked(object sender, EventArgs e)
        {
            var dbColumn = (MatchingDbColumn)((RemoteFolderPathBox)sender).Tag;

            if (dbColumn.ColumnNameOrValue.Type == TypifiedTextType.ColumnName
                && dbColumn.ColumnNameOrValue.HasValue
                && string.IsNullOrEmpty(dbColumn.DbColumnName)
                && CollectionUtil.IsListNullOrEmpty(GetSourceNames()) == false
                && GetSourceNames().Contains(dbColumn.ColumnNameOrValue.Value, StringComparer.InvariantCultureIgnoreCase))
            {
                var columnNameControl = WpfUtil.FindItemControl<ColumnPicker>(MatchingList, dbColumn, "DbLookupComboBox");
                
                if (columnNameControl != null)
                {
                    columnNameControl.SelectedValue = dbColumn.ColumnNameOrValue.Value;
                }
            }

            OnChanged(EventArgs.Empty);
        }


        /// <summary>
        /// Requires an items source to be set, since GetMatchingColumns returns null before
        /// SetMatchingColumns. Appending an empty row also updates the save button through the
        /// collection change handler.
        /// </summary>
        private void Add_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            GetMatchingColumns().Add(new MatchingDbColumn());

            OnChanged(EventArgs.Empty);

            GetHost()?.ResizeTransformColumn();
        }

        /// <summary>
        /// The button's Tag holds the row item it was created for, so the removal targets exactly
        /// that row.
        /// </summary>
        private void Remove_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var imageButton = (ImageButton)sender;

            GetMatchingColumns().Remove((MatchingDbColumn)imageButton.Tag);

            OnChanged(EventArgs.Empty);

            GetHost()?.ResizeTransformColumn();
        }

        /// <summary>
        /// Lets the duplicate checker find the picker of a duplicated database name. First takes
        /// the earliest row with an exact, case-sensitive match and throws if no row matches.
        /// </summary>
        private Control GetDbColumnControl(string dbColumnName)
        {
            var dbColumn = GetMatchingColumns().First(i => i.DbColumnName == dbColumnName);
            
            return WpfUtil.FindItemControl<MatchFieldsDataDrivenColumn>(MatchingList, dbColumn, "DbLookupComboBox", false) as Control;
        }

        /// <summary>
        /// Same lookup for the input side, matching on ColumnNameOrValue.Value.
        /// </summary>
        private Control GetInputColumnControl(string inputColumnValue)
        {
            var dbColumn = GetMatchingColumns().First(i => i.ColumnNameOrValue.Value == inputColumnValue);

            return WpfUtil.FindItemControl<RemoteFolderPathBox>(MatchingList, dbColumn, "ColumnNameOrValueComboBox", false);
        }

        /// <summary>
        /// If either name list is empty, this does nothing and keeps the current rows. Otherwise
        /// every row is replaced by the pairs that BuildMatchingColumns derives, with source names
        /// as output and target names as input.
        /// </summary>
        public void ApplyMatches()
        {
            if (CollectionUtil.IsListNullOrEmpty(GetSourceNames()) || CollectionUtil.IsListNullOrEmpty(GetTargetNames()))
                return;

            SetMatchingColumns(BuildMatchingColumns(GetSourceNames(), GetTargetNames()));

            UpdateSaveButton();
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. It fails when there are no
        /// rows, when a row lacks a database column, or when a row's input control fails its own
        /// check. After that come duplicate database names, then duplicate input column names. The
        /// callback runs before the warning in the first two cases and is passed to the input
        /// control for the third.
        /// </summary>
        public bool Validate(Action postCustomValueValidationFailMethod)
        {
            if (CollectionUtil.IsListNullOrEmpty(GetMatchingColumns()))
            {
                if (postCustomValueValidationFailMethod != null)
                    postCustomValueValidationFailMethod();

                SaveButton.Focus();
                AccessGuard.ShowWarningMessage("AtLeastOneField");
                return false;
            }

            // Goes row by row so that the first incomplete row is the one focused.
            foreach (MatchingDbColumn dbColumn in MatchingList.Items)
            {
                if (string.IsNullOrWhiteSpace(dbColumn.DbColumnName))
                {
                    if (postCustomValueValidationFailMethod != null)
                        postCustomValueValidationFailMethod();

                    DragDataHelper.FocusIndex(MatchingList, dbColumn, "DbLookupComboBox");
                    AccessGuard.ShowWarningMessage("MatchFieldValidationDbColumn");
                    return false;
                }
                
                if (dbColumn.ColumnNameOrValue.HasValue == false)
                {
                    // An empty input side is judged by the row's own control, which shows its own
                    // message.
                    if(WpfUtil.FindItemControl<RemoteFolderPathBox>(MatchingList, dbColumn, "ColumnNameOrValueComboBox").ValidateComboBox("Column", postCustomValueValidationFailMethod) == false)
                        return false;
                }
            }

            // Check for duplicate database fields
            var dbFields = GetMatchingColumns().Select(m => m.DbColumnName);
            if (!DuplicateChecker.Check(dbFields, GetDbColumnControl, ResourceKeys.Get(155895330), ResourceKeys.Get(155895497), null))
            {
                return false;
            }
            
            // Check for duplicate column name or custom values
            var nameValuePairs = GetMatchingColumns().Where(m => m.ColumnNameOrValue.Type != TypifiedTextType.CustomValue);
            // Custom values are excluded, so two rows may share the same constant while column
            // names must be distinct.
            var columns = nameValuePairs.Select(m => m.ColumnNameOrValue.Value);

            if (!DuplicateChecker.Check(columns, GetInputColumnControl, ResourceKeys.Get(155895588), ResourceKeys.Get(155895751), null))
            {
                return false;
            }

            return true; 
        }
        
        #region Public Accessors

        /// <summary>
        /// Returns null until SetMatchingColumns has been called.
        /// </summary>
        public MatchingDbColumnCollection GetMatchingColumns()
        {
            return (MatchingDbColumnCollection)MatchingList.ItemsSource;
        }

        /// <summary>
        /// New rows get their pickers filled once their containers are generated.
        /// </summary>
        public void SetMatchingColumns(MatchingDbColumnCollection value)
        {
            MatchingList.ItemsSource = value;
            UpdateSaveButton();
        }

        #endregion

        public void RefreshItems()
        {
            WpfUtil.RefreshItemsControl(MatchingList);
        }

        /// <summary>
        /// Pairs output columns with input columns through InitializeMatchingColumns; each pair's
        /// Name1 becomes the database column and Name2 the input side. If either list is null or
        /// empty, the collection is returned empty.
        /// </summary>
        public static MatchingDbColumnCollection BuildMatchingColumns(List<string> outputColumns, List<string> inputColumns)
        {
            MatchingDbColumnCollection matchingDbColumnCollection = new MatchingDbColumnCollection();
            if (!CollectionUtil.IsListNullOrEmpty(outputColumns) && !CollectionUtil.IsListNullOrEmpty(inputColumns))
            {
                foreach (NamePair x in MorphUtil.InitializeMatchingColumns((IEnumerable<string>)outputColumns, (IEnumerable<string>)inputColumns))
                    matchingDbColumnCollection.Add(new MatchingDbColumn(x.Name1, x.Name2));
            }
            return matchingDbColumnCollection;
        }

        #region EVENTS

        /// <summary>
        /// Reads the current delegate, builds the combined one and swaps it in only if the field is
        /// unchanged. Otherwise it retries with the newer value, so concurrent adds are not lost.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            EventHandler EV, EV_tmp;
            EV = ev;
            do
            {
                EV_tmp = EV;
                EventHandler NEV = (EventHandler)Delegate.Combine(EV_tmp, handler);
                EV = System.Threading.Interlocked.CompareExchange(ref ev, NEV, EV_tmp);
            }

            while (EV != EV_tmp);
        }

        /// <summary>
        /// Same retry loop with Delegate.Remove; removing a handler that was never added leaves the
        /// list as it was.
        /// </summary>
        public void RemoveChangedHandler(EventHandler handler)
        {
            EventHandler TMPev;
            EventHandler TMPev_tmp;
            TMPev = ev;
            do
            {
                TMPev_tmp = TMPev;
                EventHandler TMPnev = (EventHandler)Delegate.Remove(TMPev_tmp, handler);
                TMPev = System.Threading.Interlocked.CompareExchange(ref ev, TMPnev, TMPev_tmp);
            }

            while (TMPev != TMPev_tmp);
        }

        /// <summary>
        /// Raises with this view as sender and does nothing when no handler is registered.
        /// </summary>
        protected void OnChanged(EventArgs e)
        {
            if (ev != null)
            {
                ev(this, e);
            }
        }

        #endregion
    }
}
