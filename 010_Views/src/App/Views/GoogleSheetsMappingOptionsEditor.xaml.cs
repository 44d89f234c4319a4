/*
 * Lets the user pair Google Sheets columns (left, Name1) with columns of the other dataset (right,
 * Name2) as NamePair rows bound to pairsList. Each side's choices come from a calculated dataset's
 * field names when available, otherwise from plain column lists set by the caller. Each setter
 * that can change those lists re-runs UpdateAddEnabled, so the add button follows the counts.
 * Combo selection handlers, adds and removes raise the mapping-changed event through OnChanged,
 * and adds and removes also reset the action's validation. Validate checks the rows in a fixed
 * order and reports the first problem to the status bar.
 */
#pragma warning disable CS1591
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Views
{
    internal sealed partial class GoogleSheetsMappingOptionsEditor : UserControl
    {
        /// <summary>
        /// Used for ResetValidation after adds and removes; it may be null, hence the
        /// null-conditional calls.
        /// </summary>
        private GoogleSheetsMapping Action;
        private string title;
        private MetaDataset sheetMetaDataset;
        private MetaDataset morphMetaDataset;
        /// <summary>
        /// Fallback column lists, used only when the matching MetaDataset is not calculated.
        /// </summary>
        private List<string> sheetColumns;
        private List<string> morphColumns;
        /// <summary>
        /// Multicast handler list, changed atomically by AddChangedHandler and
        /// RemoveChangedHandler.
        /// </summary>
        private EventHandler mappingChanged;
        public GoogleSheetsMappingOptionsEditor()
        {
            InitializeComponent();
            // Row combo boxes can only be filled once their containers exist, so filling waits for
            // the generator to report ContainersGenerated.
            pairsList.ItemContainerGenerator.StatusChanged += OnItemContainerStatusChanged;
            ((INotifyCollectionChanged)pairsList.Items).CollectionChanged += (e, s) =>
            {
                // Only Add and Remove re-check the add button; replacing ItemsSource raises a
                // Reset instead, which is why SetNamePairs calls UpdateAddEnabled itself.
                if (HelperUtil.IsOneOf(s.Action, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove))
                    UpdateAddEnabled();
            };
        }
        public GoogleSheetsMapping GetAction()
        {
            return Action;
        }
        public void SetAction(GoogleSheetsMapping e)
        {
            Action = e;
        }
        private void OnItemContainerStatusChanged(object e, EventArgs s)
        {
            if (pairsList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                foreach (NamePair pair in this.pairsList.Items)
                {
                    var morphCombobox = WpfUtil.FindItemControl<ColumnMappingItem>(this.pairsList, pair, "Name1", true);
                    // With no known column list, the combo gets a one-item list holding the pair's
                    // current name so the saved value still shows.
                    if (!CollectionUtil.IsListNullOrEmpty(GetLeftColumnNames()))
                        morphCombobox.SetComboBox(GetLeftColumnNames(), pair.Name1, false);
                    else
                        morphCombobox.SetComboBox(new string[] { pair.Name1 }, pair.Name1, false);

                    var dwCombobox = WpfUtil.FindItemControl<ColumnMappingItem>(this.pairsList, pair, "Name2", true);
                    if (!CollectionUtil.IsListNullOrEmpty(GetRightColumnNames()))
                        dwCombobox.SetComboBox(GetRightColumnNames(), pair.Name2, false);
                    else
                        dwCombobox.SetComboBox(new string[] { pair.Name2 }, pair.Name2, false);
                }
            }
        }

        public void UpdateAddEnabled()
        {
            // Enabled only while both sides have columns and there are fewer pairs than the
            // smaller side: with 3 left and 5 right columns, 2 pairs allow one more add, 3 pairs
            // do not.
            addButton.IsEnabled = GetNamePairs() != null
                && !CollectionUtil.IsListNullOrEmpty(GetLeftColumnNames())
                && !CollectionUtil.IsListNullOrEmpty(GetRightColumnNames())
                && GetNamePairs().Count < Math.Min(GetLeftColumnNames().Count(), GetRightColumnNames().Count());
        }

        private void OnName1Changed(object e, SelectionChangedEventArgs s)
        {
            OnChanged(EventArgs.Empty);
        }

        private void OnName2Changed(object e, SelectionChangedEventArgs s)
        {
            OnChanged(EventArgs.Empty);
        }

        private void OnAdd(object e, RoutedEventArgs s)
        {
            GetNamePairs().Add(new NamePair());
            OnChanged(EventArgs.Empty);
            GetAction()?.ResetValidation();
        }

        private void OnRemove(object e, RoutedEventArgs s)
        {
            var ib = (ImageButton)e;
            // The remove button's Tag carries the row's NamePair.
            GetNamePairs().Remove((NamePair)ib.Tag);
            OnChanged(EventArgs.Empty);
            GetAction()?.ResetValidation();
        }

        private Control FindName1Control(string e)
        {
            // First throws if no pair has this name; with duplicate names the control of the first
            // matching pair is returned.
            var m = GetNamePairs().First(t => t.Name1 == e);
            return WpfUtil.FindItemControl<ColumnMappingItem>(pairsList, m, "Name1", false);
        }

        public void AutoMatchColumns()
        {
            // Leaves the existing pairs untouched unless both sides have columns; the matches
            // themselves are built from the two MetaDatasets, not from the fallback lists.
            if (CollectionUtil.IsListNullOrEmpty(GetLeftColumnNames()) || CollectionUtil.IsListNullOrEmpty(GetRightColumnNames())) return;
            SetNamePairs(MorphUtil.InitializeMatchingColumns(sheetMetaDataset, morphMetaDataset));
            UpdateAddEnabled();
        }

        /// <summary>
        /// Stops at the first failure: no pairs focuses the add button, a blank name highlights
        /// that row's combo, and then duplicate left names and duplicate right names are checked in
        /// that order.
        /// </summary>
        public bool Validate()
        {
            if (CollectionUtil.IsListNullOrEmpty(GetNamePairs()))
            {
                addButton.Focus();
                ErrorReporter.WriteToDebugLogAndStatusBar(Translate("NoMappingError"), this);
                return false;
            }
            foreach (NamePair pair in pairsList.Items)
            {
                if (string.IsNullOrWhiteSpace(pair.Name1))
                {
                    ItemHighlighter.HighlightItemControl(this.pairsList, pair, "Name1");
                    ErrorReporter.WriteToDebugLogAndStatusBar(Translate("EmptyGoogleSheetAlertError"), this);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(pair.Name2))
                {
                    ItemHighlighter.HighlightItemControl(this.pairsList, pair, "Name2");
                    ErrorReporter.WriteToDebugLogAndStatusBar(Translate("EmptyColumnAlertError"), this);
                    return false;
                }
            }
            if (!ValidationHelper.VerifyControlsAreUnique(GetNamePairs().Select(e => e.Name1), FindName1Control,
                    Translate("DuplicateGoogleSheetError"), "column", null))
            {
                return false;
            }

            if (!ValidationHelper.VerifyControlsAreUnique(GetNamePairs().Select(e => e.Name2), e =>
            {
                var name = e;
                var m = GetNamePairs().First(t => t.Name2 == name);
                return WpfUtil.FindItemControl<ColumnMappingItem>(pairsList, m, "Name2", false);
            }, Translate("DuplicateColumnError"), "column", null))
            {
                return false;
            }
            return true;
        }

        public NamePairCollection GetNamePairs()
        {
            // The cast throws if ItemsSource holds some other collection type.
            return (NamePairCollection)pairsList.ItemsSource;
        }

        public void SetNamePairs(NamePairCollection e)
        {
            // Clearing first makes the list rebind even when the same collection instance is
            // passed again.
            pairsList.ItemsSource = null;
            pairsList.ItemsSource = e;
            UpdateAddEnabled();
        }

        public MetaDataset GetLeftDataset()
        {
            return sheetMetaDataset;
        }

        public void SetLeftDataset(MetaDataset e)
        {
            sheetMetaDataset = e;
            UpdateAddEnabled();
        }

        public MetaDataset GetRightDataset()
        {
            return morphMetaDataset;
        }

        public void SetRightDataset(MetaDataset e)
        {
            morphMetaDataset = e;
            UpdateAddEnabled();
        }

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string e)
        {
            // A null or empty title falls back to the localized FilePath text.
            title = string.IsNullOrEmpty(e) ? Translate("FilePath") : e;
            // When abbreviation changes the text, the full title becomes the tooltip; otherwise
            // any earlier tooltip is cleared.
            titleText.Text = StringUtil.AbbreviateWithEllipsis(title, 20);
            if (titleText.Text != title)
            {
                titleText.ToolTip = title;
                return;
            }
            titleText.ToolTip = null;
        }

        public List<string> GetLeftColumns()
        {
            return sheetColumns;
        }

        public void SetLeftColumns(List<string> e)
        {
            sheetColumns = e;
            UpdateAddEnabled();
        }

        public List<string> GetRightColumns()
        {
            return morphColumns;
        }

        public void SetRightColumns(List<string> e)
        {
            morphColumns = e;
            UpdateAddEnabled();
        }

        public List<string> GetLeftColumnNames()
        {
            // A calculated dataset's field names take priority over the list given to
            // SetLeftColumns, and a new list is built on each call.
            if (MetaDataset.IsCalculated(sheetMetaDataset))
                return sheetMetaDataset.Dataset.FieldNames.ToList();
            else
                return sheetColumns;
        }

        public List<string> GetRightColumnNames()
        {
            if (MetaDataset.IsCalculated(morphMetaDataset))
                return morphMetaDataset.Dataset.FieldNames.ToList();
            else
                return morphColumns;
        }

        public void AddChangedHandler(EventHandler e)
        {
            EventHandler eventHandler = mappingChanged;
            EventHandler eventHandler2;
            // Lock-free add: combine with the current list and swap it in only if no other thread
            // replaced the field meanwhile, retrying otherwise.
            do
            {
                eventHandler2 = eventHandler;
                var value = (EventHandler)Delegate.Combine(eventHandler2, e);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref mappingChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        public void RemoveChangedHandler(EventHandler e)
        {
            EventHandler eventHandler = mappingChanged;
            EventHandler eventHandler2;
            do
            {
                // Same retry loop as AddChangedHandler, removing instead of combining.
                eventHandler2 = eventHandler;
                var value = (EventHandler)Delegate.Remove(eventHandler2, e);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref mappingChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        private void OnChanged(EventArgs e)
        {
            // The field is read once, so a handler list emptied between the null check and the
            // call cannot cause a null invocation.
            mappingChanged?.Invoke(this, e);
        }

        protected string Translate(string s)
        {
            // A missing translation becomes an empty string rather than null.
            return Localizer.Localize(this, s) ?? string.Empty;
        }
    }
}
