/*
 * Edits a list of rows, each matching a database column name to a column name or value. Callers
 * supply the column names and value options as lists. RebuildMatches pairs them through
 * BuildMatches and binds the result as the list's ItemsSource. The add and delete buttons edit
 * that bound collection, raise MatchChanged and ask the host window to refresh its results. Once
 * row containers exist, each row's selector and editor get their options, and choosing one side of
 * a row can fill in the other when the names match ignoring case. Validate checks the rows and
 * reports the first problem it finds.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Views
{
    internal sealed partial class ColumnMatchingControl : UserControl
    {
        #region Fields (4) 

        /// <summary>
        /// Column names offered in every row's name selector; their count also caps the number of
        /// rows, because Add is enabled only while there are fewer matches than columns.
        /// </summary>
        private List<string> _columns = new List<string>();
        private MorphTestWindow_CS_WPF _observerWindow;
        /// <summary>
        /// Value options for the row editors; when non-empty they replace each row's own single
        /// option.
        /// </summary>
        private List<string> _values = new List<string>();
        /// <summary>
        /// Private event: outside code subscribes through AddChanged and RemoveChanged, and
        /// OnChanged raises it after adds, removes and selection edits.
        /// </summary>
        private event EventHandler MatchChanged;

        #endregion Fields 

        #region Constructors (1)

        public ColumnMatchingControl()
        {
            InitializeComponent();
            // Container generation fills each row's controls with options, and Add or Remove on
            // Items keeps the Add button state current.
            this.MatchingList.ItemContainerGenerator.StatusChanged += HandleListActionsStatusChange;
            ((INotifyCollectionChanged)this.MatchingList.Items).CollectionChanged += this.HandleListActionsItemsCollectionChanged;
        }

        #endregion Constructors 

        #region Methods (25) 

        // Public Methods (15) 

        public MorphTestWindow_CS_WPF GetHost() => _observerWindow;
        public void SetHost(MorphTestWindow_CS_WPF host) => _observerWindow = host;
        public List<string> GetDbColumnNames() => _columns;
        public void SetDbColumnNames(List<string> columns) => _columns = columns;
        public List<string> GetValueOptions() => _values;
        public void SetValueOptions(List<string> values) => _values = values;

        public void UpdateAddButtonState()
        {
            // Example: with 3 column names and 3 matches, 3 < 3 is false, so Add is disabled; Add
            // is also disabled when no collection is bound or the column list is empty.
            this.AddButton.IsEnabled = !(this.GetMatches() is null) && !CollectionUtil.IsListNullOrEmpty(this.GetDbColumnNames()) && this.GetMatches().Count < this.GetDbColumnNames().Count();
        }

        public void RebuildMatches()
        {
            // If either list is empty, the current matches are kept as they are instead of being
            // replaced with an empty collection.
            if (CollectionUtil.IsListNullOrEmpty(this.GetDbColumnNames()) || CollectionUtil.IsListNullOrEmpty(this.GetValueOptions()))
            {
                return;
            }
            this.SetMatches(BuildMatches(this.GetDbColumnNames(), this.GetValueOptions()));
            this.UpdateAddButtonState();
        }

        /// <summary>
        /// Runs its checks in order and returns false at the first failure: empty list, blank
        /// column name, missing value, repeated column name, repeated value; failAction runs before
        /// focus moves and an error is shown in the first two checks, is handed to the row editor
        /// in the third, and is not used by the duplicate checks.
        /// </summary>
        public bool Validate(Action failAction)
        {
            if (CollectionUtil.IsListNullOrEmpty(this.GetMatches()))
            {
                if (failAction != null)
                {
                    failAction();
                }
                this.AddButton.Focus();
                MessageDialogs.ShowError(this.LocalizeText(StringResources.GetString(1620372645)), this);
                return false;
            }
            // Walks the rows in display order, so the first invalid row is the one brought into
            // view.
            foreach (MatchingDbColumn mc in this.MatchingList.Items)
            {
                if (String.IsNullOrWhiteSpace(mc.DbColumnName))
                {
                    if (failAction != null)
                    {
                        failAction();
                    }
                    ControlFinder.JumpToItemControl(this.MatchingList, mc, "DbColumnNameComboBox");
                    MessageDialogs.ShowError(this.LocalizeText(StringResources.GetString(1620372737)), this);
                    return false;
                }
                if (!mc.ColumnNameOrValue.HasValue)
                {
                    // The row's own editor shows the message and decides whether a missing value
                    // is acceptable; the loop goes on only if ValidateInput succeeds.
                    var cve = WpfUtil.FindItemControl<ColumnValueEditor_CS_WPF>(this.MatchingList, mc, "ColumnNameOrValueControl", true);
                    if (!cve.ValidateInput(this.LocalizeText(StringResources.GetString(1620373202)), failAction))
                    {
                        return false;
                    }
                }
            }
            //Validate for any Key Duplicates.
            if (!Confirmations.CheckNoDuplicates(this.GetMatches().Select(mc => mc.DbColumnName), mpe => (Control)this.FindColumn(mpe), this.LocalizeText(StringResources.GetString(1620373188)), StringResources.GetString(1620373145), null))
            {
                return false;
            }
            //Validate for cross field duplicate mappings.
            if (!Confirmations.CheckNoDuplicates(this.GetMatches().Where(by => by.ColumnNameOrValue.Type != TypifiedTextType.Expression).Select(mc => mc.ColumnNameOrValue.Value), mpe => (Control)this.FindColumnNameOrValue(mpe), this.LocalizeText(StringResources.GetString(1620372986)), StringResources.GetString(1620372891), null))
            {
                return false;
            }
            // Reached only when no column name repeats and no non-expression value repeats;
            // expression values are left out of the second check, so the same expression may
            // appear in several rows.
            return true;
        }

        public MatchingDbColumnCollection GetMatches()
        {
            // Null until a collection has been bound through SetMatches.
            return (MatchingDbColumnCollection)this.MatchingList.ItemsSource;
        }

        public void SetMatches(MatchingDbColumnCollection matches)
        {
            // Replacing ItemsSource raises Reset on Items, which the collection handler ignores,
            // so the Add state is recomputed here.
            this.MatchingList.ItemsSource = matches;
            this.UpdateAddButtonState();
        }

        public void RefreshMatches()
        {
            WpfUtil.RefreshItemsControl(this.MatchingList);
        }

        public void AddChanged(EventHandler handler)
        {
            this.MatchChanged += handler;
        }

        public void RemoveChanged(EventHandler handler)
        {
            this.MatchChanged -= handler;
        }

        /// <summary>
        /// Convert a collection of column names (DB) and string values into a matching column collection.
        /// </summary>
        public static MatchingDbColumnCollection BuildMatches(List<string> columns, List<string> values)
        {
            // Always returns a new collection, which is empty if either list is null or empty;
            // each pair from InitializeMatchingColumns becomes a row with Name1 as its column and
            // Name2 as its value.
            MatchingDbColumnCollection mhc = new MatchingDbColumnCollection();
            if (!CollectionUtil.IsListNullOrEmpty(columns) && !CollectionUtil.IsListNullOrEmpty(values))
            {
                foreach (var og in MorphUtil.InitializeMatchingColumns(columns, values))
                {
                    MatchingDbColumn mc = new MatchingDbColumn(og.Name1, og.Name2);
                    mhc.Add(mc);
                }
            }
            return mhc;
        }

        // Protected Methods (2) 

        protected void OnChanged(EventArgs e)
        {
            this.MatchChanged?.Invoke(this, e);
        }

        protected string LocalizeText(string z)
        {
            // An empty string replaces a null result, so the error dialogs never receive null
            // text.
            return Localizer.Localize(this, z) ?? String.Empty;
        }

        // Private Methods (8) 

        private void HandleListActionsStatusChange(object e, EventArgs s)
        {
            // Acts only once every container has been generated, because FindItemControl needs
            // each row's generated template.
            if (this.MatchingList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                foreach (MatchingDbColumn mc in this.MatchingList.Items)
                {
                    var nameSelector = WpfUtil.FindItemControl<ColumnNameSelector>(this.MatchingList, mc, "DbColumnNameComboBox", true);
                    if (!CollectionUtil.IsListNullOrEmpty(this.GetDbColumnNames()))
                    {
                        nameSelector.SetItems(this.GetDbColumnNames(), mc.DbColumnName, false);
                    }
                    else
                    {
                        // Without a shared column list, the selector offers only the row's current
                        // column, so its selection still shows.
                        nameSelector.SetItems(new string[] { mc.DbColumnName }, mc.DbColumnName, false);
                    }
                    var cve = WpfUtil.FindItemControl<ColumnValueEditor_CS_WPF>(this.MatchingList, mc, "ColumnNameOrValueControl", true);
                    if (!CollectionUtil.IsListNullOrEmpty(this.GetValueOptions()))
                    {
                        cve.SetPrimaryOptions(this.GetValueOptions());
                    }
                    else if (mc.ColumnNameOrValue.Type == TypifiedTextType.NonEditing)
                    {
                        cve.SetPrimaryOptions(new string[] { mc.ColumnNameOrValue.Value });
                    }
                }
            }
        }

        private void HandleListActionsItemsCollectionChanged(object e, NotifyCollectionChangedEventArgs s)
        {
            // Reset, Replace and Move are ignored; SetMatches covers a rebinding itself.
            if (HelperUtil.IsOneOf(s.Action, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove))
            {
                this.UpdateAddButtonState();
            }
        }

        private void AddMatchingPairBtn_Click(object e, RoutedEventArgs s)
        {
            // Adds a blank row, which Validate later flags until a column is chosen.
            this.GetMatches().Add(new MatchingDbColumn());
            this.OnChanged(EventArgs.Empty);
            this.GetHost()?.RefreshResults();
        }

        private void ManualMatchBtn_Click(object e, RoutedEventArgs s)
        {
            // Each delete button carries its row in Tag, and that row is removed from the bound
            // collection.
            var btn = (ImageButton)e;
            this.GetMatches().Remove((MatchingDbColumn)btn.Tag);
            this.OnChanged(EventArgs.Empty);
            this.GetHost()?.RefreshResults();
        }

        private void MatchColumnNameOrValueChanged(object e, System.Windows.Controls.SelectionChangedEventArgs s)
        {
            var cb = (ColumnSelector)e;
            MatchingDbColumn mc = (MatchingDbColumn)cb.Tag;
            // Auto-fills an empty NonEditing value from the chosen column. Example: column "Email"
            // with value options containing "email" sets the value to "Email", keeping the
            // column's spelling.
            if (mc.ColumnNameOrValue.Type == TypifiedTextType.NonEditing && !mc.ColumnNameOrValue.HasValue && (!CollectionUtil.IsListNullOrEmpty(this.GetValueOptions())) && !string.IsNullOrEmpty(mc.DbColumnName))
            {
                if (this.GetValueOptions().Contains(mc.DbColumnName, StringComparer.InvariantCultureIgnoreCase))
                {
                    mc.ColumnNameOrValue.Value = mc.DbColumnName;
                    // The value was set directly on the row, so the editor rebinds to show the new
                    // text.
                    WpfUtil.FindItemControl<ColumnValueEditor_CS_WPF>(this.MatchingList, mc, "ColumnNameOrValueControl", true)?.RebindCurrentText();
                }
            }

            this.OnChanged(EventArgs.Empty);
        }
        private void MatchColumnNameChanged(object e, EventArgs s)
        {
            var mcv = (ColumnValueEditor_CS_WPF)e;
            MatchingDbColumn mc = (MatchingDbColumn)mcv.Tag;
            // The reverse case: when a NonEditing value is set and the column is still empty, the
            // column that matches it ignoring case is selected in the row's selector.
            if (mc.ColumnNameOrValue.Type == TypifiedTextType.NonEditing && mc.ColumnNameOrValue.HasValue && String.IsNullOrEmpty(mc.DbColumnName) && !CollectionUtil.IsListNullOrEmpty(this.GetDbColumnNames()))
            {
                if (this.GetDbColumnNames().Contains(mc.ColumnNameOrValue.Value, StringComparer.InvariantCultureIgnoreCase))
                {
                    var findItem = WpfUtil.FindItemControl<ColumnSelector>(this.MatchingList, mc, "DbColumnNameComboBox", true);
                    if (findItem != null)
                    {
                        findItem.SelectedValue = mc.ColumnNameOrValue.Value;
                    }
                }
            }
            this.OnChanged(EventArgs.Empty);
        }

        private Control FindColumn(string columnName)
        {
            // Matches the column name exactly and with case, and returns that row's name selector
            // to the duplicate check so it can point at the row.
            var mc = this.GetMatches().First(m => m.DbColumnName == columnName);
            return WpfUtil.FindItemControl<ColumnNameSelector>(this.MatchingList, mc, "DbColumnNameComboBox", false);
        }

        private Control FindColumnNameOrValue(string value)
        {
            // Returns the value editor of the first row with this exact value, for the value
            // duplicate check.
            var mc = this.GetMatches().First(m => m.ColumnNameOrValue.Value == value);
            return WpfUtil.FindItemControl<ColumnValueEditor_CS_WPF>(this.MatchingList, mc, "ColumnNameOrValueControl", false);
        }
        #endregion Methods 
    }
}
