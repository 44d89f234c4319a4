/*
 * Lets the user create or edit a catalog predicate made of a predicate type, a value and a catalog
 * state meaning. The constructor fills the inputs from the optional source predicate and disables
 * all of them. The Loaded handler fetches the meanings asynchronously, fills the meaning combo and
 * then enables the inputs. If that fetch fails, the window closes with a false result. The OK
 * handler checks the input, builds a new predicate and closes with a true result; callers then
 * read it through GetResultRule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Logging;

namespace Views
{
    /// <summary>
    /// Window to edit or create a search predicate.
    /// </summary>
    internal sealed partial class AddOrEditPredicateWindow : Window
    {
        /// <summary>
        /// Empty until LoadMeaningsAsync succeeds, so the fallback lookups below find nothing
        /// before then.
        /// </summary>
        private IReadOnlyList<CatalogStateMeaning> meanings = Array.Empty<CatalogStateMeaning>();
        private readonly CatalogPredicateViewModel sourcePredicate;

        /// <summary>
        /// Stays null unless the OK handler succeeds, so cancelling or a failed load leaves
        /// GetResultRule returning null.
        /// </summary>
        private CatalogPredicateViewModel resultPredicate;

        public AddOrEditPredicateWindow(CatalogPredicateViewModel searchIndexPredicate = null)
        {
            this.InitializeComponent();

            this.sourcePredicate = searchIndexPredicate;

            this.predicateCombo.Initialize(CatalogStatePredicateType.MatchEqual);
            
            if (this.sourcePredicate != null)
            {
                this.predicateCombo.SelectedValue = this.sourcePredicate.Predicate;
                this.valueBox.Text = this.sourcePredicate.Value;
            }

            // Inputs stay disabled until the meanings arrive, so OK cannot be pressed while the
            // meaning combo is still empty.
            this.predicateCombo.IsEnabled = false;
            this.valueBox.IsEnabled = false;
            this.meaningCombo.IsEnabled = false;
            this.okButton.IsEnabled = false;

            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// Gets the predicate.
        /// </summary>
        /// <returns></returns>
        public CatalogPredicateViewModel GetResultRule()
        {
            return resultPredicate;
        }

        /// <summary>
        /// Sets the predicate.
        /// </summary>
        /// <param name="predicate"></param>
        private void SetPredicate(CatalogPredicateViewModel predicate)
        {
            this.resultPredicate = predicate;
        }

        /// <summary>
        /// Loads the catalog state meanings when the window is loaded.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            await this.LoadMeaningsAsync();
        }

        /// <summary>
        /// Loads the catalog state meanings.
        /// </summary>
        private async Task LoadMeaningsAsync()
        {
            try
            {
                // The busy cursor covers only the fetch; its scope is disposed before the combo is
                // filled.
                using (BusyCursorScope.Begin())
                {
                    this.meanings = await CatalogOperations.GetStateMeaningsAsync(CancellationToken.None);
                }
                this.InitializeMeaningComboBox();

                this.predicateCombo.IsEnabled = true;
                this.valueBox.IsEnabled = true;
                this.meaningCombo.IsEnabled = true;
                this.okButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Loggers.App.Error(ex, "Failed to load catalog state meanings.");
                MessageBox.Show("Failed to load catalog state meanings.\n" + ex.Message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                // On a failed load the window reports false before closing, and no predicate is
                // produced.
                this.DialogResult = false;
                this.Close();
            }
        }

        /// <summary>
        /// Initializes the meaning combo box.
        /// </summary>
        private void InitializeMeaningComboBox()
        {
            this.meaningCombo.ItemsSource = this.meanings;
            this.meaningCombo.DisplayMemberPath = "DisplayName";
            this.meaningCombo.SelectedValuePath = "Key";

            string selectedKey = this.sourcePredicate?.MeaningKey;
            // A missing or blank source key falls back to the first meaning's key. A null list
            // entry ends up as null here.
            string fallbackKey = string.IsNullOrWhiteSpace(selectedKey)
                ? this.meanings.FirstOrDefault()?.Key
                : selectedKey;

            // The match ignores case. For example, a stored key "open" selects a meaning keyed
            // "Open". A key matching no meaning falls back to the first meaning, and an empty list
            // leaves the selection null.
            CatalogStateMeaning matchedMeaning = this.meanings.FirstOrDefault(m => string.Equals(m.Key, fallbackKey, StringComparison.OrdinalIgnoreCase));
            fallbackKey = matchedMeaning != null
                ? matchedMeaning.Key
                : this.meanings.FirstOrDefault()?.Key;

            this.meaningCombo.SelectedValue = fallbackKey;
            // The UI is refreshed explicitly after the programmatic selection.
            UpdateUiWhenMeaningChanged();
        }

        /// <summary>
        /// Meaning selection changed event.
        /// </summary>
        private void meaningComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateUiWhenMeaningChanged();
        }

        /// <summary>
        /// Add Button clicked event.
        /// </summary>
        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text counts as empty and keeps the dialog open.
            if (string.IsNullOrWhiteSpace(this.valueBox.Text))
            {
                MessageBox.Show("Please Enter a value for the defined Predicate.", "Information",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Without a selected meaning, for example when the list is empty, no predicate is
            // built.
            if (this.meaningCombo.SelectedItem is not CatalogStateMeaning selectedMeaning)
            {
                MessageBox.Show("Please choose a catalog state value.", "Information", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // A new object is created, so the source predicate is never modified. The meaning's
            // key, display name and color are copied onto it.
            var searchIndexPredicate = new CatalogPredicateViewModel
            {
                Predicate = (CatalogStatePredicateType)this.predicateCombo.SelectedValue,
                Value = this.valueBox.Text,
                MeaningKey = selectedMeaning.Key,
                MeaningDisplayName = selectedMeaning.DisplayName,
                MeaningColor = selectedMeaning.Color
            };

            this.SetPredicate(searchIndexPredicate);
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Cancel button clicked event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
