/*
 * Keeps an ordered, editable list of catalog state rules as view models, so the user can add,
 * edit, remove and reorder them through dialogs, and raises RulesChanged after each change the
 * user makes. LoadRules replaces the whole list from stored rules and resolves each rule's meaning
 * key against a meaning dictionary to get a display name and color. SetMeanings resolves the
 * existing items again when that dictionary changes. GetRules turns the items back into plain
 * rules. LoadRules and SetMeanings never raise RulesChanged.
 */
using System.Collections.ObjectModel;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed partial class CatalogStateRulesEditor
    {
        /// <summary>
        /// Meaning lookup kept between calls. LoadRules keeps the previous one when it is passed
        /// null, while SetMeanings replaces it even with null.
        /// </summary>
        private IReadOnlyDictionary<string, CatalogStateMeaning>? meanings;
        /// <summary>
        /// The order of these items is the rule order that GetRules returns and that the reorder
        /// dialog changes.
        /// </summary>
        private ObservableCollection<CatalogPredicateViewModel> ruleItems = new ObservableCollection<CatalogPredicateViewModel>();

        /// <summary>
        /// Raised after add, edit, remove and a confirmed reorder, not after programmatic loads.
        /// </summary>
        public event EventHandler? RulesChanged;

        public CatalogStateRulesEditor()
        {
            InitializeComponent();
        }

        private void OnAddRuleClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new CatalogStateRuleDialog(null);
            // If the dialog is cancelled or returns no rule, the list stays as it was and no event
            // is raised.
            if (dialog.ShowDialog() == true && dialog.GetResultRule() != null)
            {
                ruleItems.Add(dialog.GetResultRule());
                RefreshItems();
                RaiseRulesChanged(EventArgs.Empty);
            }
        }

        private void OnEditRuleClicked(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the row's view model.
            if (sender is Button button && button.Tag is CatalogPredicateViewModel item)
            {
                // The index lets the edited result replace the item at the same position. An item
                // that is no longer in the list is ignored.
                var index = ruleItems.IndexOf(item);
                if (index >= 0)
                {
                    var dialog = new CatalogStateRuleDialog(item);
                    if (dialog.ShowDialog() == true && dialog.GetResultRule() != null)
                    {
                        ruleItems[index] = dialog.GetResultRule();
                        RefreshItems();
                        RaiseRulesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        private void OnRemoveRuleClicked(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.Tag is CatalogPredicateViewModel item)
            {
                ruleItems.Remove(item);
                RefreshItems();
                RaiseRulesChanged(EventArgs.Empty);
            }
        }

        private void OnReorderClicked(object sender, RoutedEventArgs e)
        {
            // The live collection is passed in, not a copy, and RulesChanged follows only when the
            // dialog returns true.
            if (ListReorderDialog<CatalogPredicateViewModel>.ShowReorderDialog(ruleItems, ResourceStrings.ResolveString(548548755), null, ResourceStrings.ResolveString(548548737), null, null, Window.GetWindow(this)))
                RaiseRulesChanged(EventArgs.Empty);
        }

        private void RefreshItems()
        {
            // Clearing ItemsSource first makes the list bind again, so replaced items show.
            // Setting the same collection again would not do that.
            RulesList.ItemsSource = null;
            RulesList.ItemsSource = ruleItems;
            UpdatePanels();
        }

        private void UpdatePanels()
        {
            // With no rules, the empty panel shows instead of the items panel. Reordering needs at
            // least two rules.
            bool hasRules = ruleItems.Count > 0;
            WpfUtil.SetVisibility(hasRules, new UIElement[] { ItemsPanel });
            WpfUtil.SetVisibility(!hasRules, new UIElement[] { EmptyPanel });
            WpfUtil.EnableControls(ruleItems.Count > 1, new UIElement[] { ReorderButton });
        }

        public void LoadRules(List<CatalogStateRule> rules, IReadOnlyDictionary<string, CatalogStateMeaning>? newMeanings)
        {
            if (newMeanings != null)
                meanings = newMeanings;

            ruleItems.Clear();
            // A null or empty list still ends with the items cleared and the empty panel shown.
            if (!CollectionUtil.IsListNullOrEmpty(rules))
            {
                foreach (var rule in rules)
                {
                    CatalogStateMeaning? meaning = null;
                    if (meanings != null && !string.IsNullOrEmpty(rule.MeaningKey))
                        meanings.TryGetValue(rule.MeaningKey, out meaning);

                    ruleItems.Add(new CatalogPredicateViewModel()
                    {
                        Predicate = rule.Predicate,
                        Value = rule.Value ?? string.Empty,
                        MeaningKey = rule.MeaningKey,
                        MeaningDisplayName = meaning?.DisplayName ?? rule.MeaningKey,
                        MeaningColor = meaning?.Color
                    });
                }
            }
            RefreshItems();
        }


        public void SetMeanings(IReadOnlyDictionary<string, CatalogStateMeaning>? newMeanings)
        {
            meanings = newMeanings;

            // With null meanings, existing items keep their previous display name and color.
            if (ruleItems.Count == 0 || meanings == null)
                return;

            foreach (var item in ruleItems)
            {
                if (!string.IsNullOrEmpty(item.MeaningKey) && meanings.TryGetValue(item.MeaningKey, out var meaning))
                {
                    item.MeaningDisplayName = meaning.DisplayName;
                    item.MeaningColor = meaning.Color;
                }
                else
                {
                    // An empty or unknown key falls back to showing the key itself and clears the
                    // color.
                    item.MeaningDisplayName = item.MeaningKey;
                    item.MeaningColor = null;
                }
            }
        }

        public List<CatalogPredicateViewModel> GetRuleItems()
        {
            // Returns a new list, so callers cannot add to or remove from the editor's collection,
            // though they share the item objects.
            return [.. ruleItems];
        }

        public List<CatalogStateRule> GetRules()
        {
            // Only predicate, value and meaning key are carried back. The display name and color
            // are rebuilt from the meanings on the next load. A null value loaded earlier comes
            // back as an empty string.
            return [.. ruleItems.Select(i => new CatalogStateRule { Predicate = i.Predicate, Value = i.Value, MeaningKey = i.MeaningKey })];
        }

        protected void RaiseRulesChanged(EventArgs e)
        {
            RulesChanged?.Invoke(this, e);
        }
    }
}
