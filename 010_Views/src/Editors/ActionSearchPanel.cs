/*
 * Builds a search panel that filters actions by a text and lists the matches, grouped under
 * category labels, in a SearchResultsList. ApplySearch walks five category groups from
 * OptionLists, then counts matches in the whole ActionCatalog and, if any, adds a trailing control
 * whose click passes the same filter to the hosting ActionSearchHost. MatchesSearch is the single
 * matching rule for both passes. Selections in the list are relayed as this panel's ActionSelected
 * event, with the panel as sender.
 */
namespace Editors {
    internal sealed class ActionSearchPanel : System.Windows.Controls.UserControl {
        private SearchResultsList resultsList;
        private System.Windows.Controls.TextBlock txtFilterEmpty;
        public ActionSearchPanel() {
            // LastChildFill lets the results list, added last, take all space below the top-docked
            // text block.
            System.Windows.Controls.DockPanel rootpanel = new System.Windows.Controls.DockPanel();
            rootpanel.LastChildFill = true;
            rootpanel.Focusable = false;
            txtFilterEmpty = ControlFactory.epa(ResourceLookup.aus(167708025), new System.Windows.Thickness(10), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, false, false, null);
            // Starts collapsed; nothing in this class makes it visible again.
            txtFilterEmpty.Visibility = System.Windows.Visibility.Collapsed;
            rootpanel.Children.Add(txtFilterEmpty);
            System.Windows.Controls.DockPanel.SetDock(txtFilterEmpty, System.Windows.Controls.Dock.Top);
            resultsList = new SearchResultsList();
            // Routes the list's selection event through Preview_CommandIdentifierPreview so
            // outside code subscribes only to ActionSelected.
            resultsList.gqn(new Morph.CSContracts.ObjectEventHandler<System.Tuple<string, ActionDescriptor>>(Preview_CommandIdentifierPreview));
            rootpanel.Children.Add(resultsList);
            Content = rootpanel;
        }
        /// <summary>
        /// Finds the nearest ActionSearchHost ancestor; the caller uses ?. so a missing host makes
        /// the click do nothing.
        /// </summary>
        private ActionSearchHost GetHomePopup() {
            return Morph.CSContracts.Util.WpfUtil.FindParentByType<ActionSearchHost>(this);
        }
        /// <summary>
        /// Rebuilds the list from the filter; an empty or whitespace filter matches every item, so
        /// every group with items gets its label and itemCount equals the catalog size.
        /// </summary>
        public void ApplySearch(string filterText) {
            string filter = filterText;
            resultsList.gpz();
            string[] groupLabels = new string[] { ResourceLookup.aus(167707992), ResourceLookup.aus(167707979), ResourceLookup.aus(167707974), ResourceLookup.aus(167709366), ResourceLookup.aus(167709345) };
            foreach (string catName in groupLabels) {
                System.Collections.Generic.List<ActionItem> identifiers = OptionLists.jjy(catName);
                // Reset for each group so a label is written at most once, before that group's
                // first matching item.
                bool labelInPreview = false;
                foreach (ActionItem identifier in identifiers) {
                    if (MatchesSearch(identifier, filter)) {
                        // The label is skipped when gqj returns true for the item's hvg() value,
                        // but labelInPreview stays false, so the next matching item checks again.
                        if (!labelInPreview && !resultsList.gqj(identifier.hvg())) {
                            resultsList.gqb(catName);
                            labelInPreview = true;
                        }
                        resultsList.gqa(identifier, 10);
                    }
                }
            }
            // This second pass counts matches across the whole catalog, not only the five groups,
            // so the number shown can exceed the items listed above.
            System.Collections.Generic.List<ActionItem> actions = CommandContext.duq().ActionCatalog.cll();
            int itemCount = 0;
            foreach (ActionItem identifier in actions) {
                if (MatchesSearch(identifier, filter)) {
                    itemCount++;
                }
            }
            if (itemCount > 0) {
                // The prefix depends on gqh() and is empty otherwise; it goes in front of the
                // one-item text or into format slot {0}, with the count in {1}.
                string reuse = (resultsList.gqh()) ? ResourceLookup.aus(167709330) : string.Empty;
                dje_z5NDZ9VKJ7SVHXA2ZX5MK5MNERGSA_ejd more = ControlFactory.epc((itemCount == 1) ? (reuse + ResourceLookup.aus(167709418)) : string.Format(ResourceLookup.aus(167709326), reuse, itemCount), new System.Windows.Thickness(10), null, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null, null, false, false, null);
                // The delegate captures filter, so a click sends the text as it was when this list
                // was built, even if the search text has changed since.
                more.dje_zPZF8W4AR_ejd += delegate (object sender, System.Windows.RoutedEventArgs patternBlockArg) { this.GetHomePopup()?.abau(filter); };
                resultsList.gqc(more);
            }
        }
        public bool IsListExpanded() {
            return resultsList.gpx();
        }
        public bool IsListFiltered() {
            return resultsList.gql();
        }
        public void SetListFiltered(bool show) {
            resultsList.gqm(show);
        }
        /// <summary>
        /// Case-insensitive substring test on DisplayName or MiniHelp, e.g. filter "cop" matches a
        /// display name "Copy"; a null or whitespace filter always returns true.
        /// </summary>
        public static bool MatchesSearch(ActionItem commandIdentifier, string filterText) {
            if (string.IsNullOrWhiteSpace(filterText) || Morph.CSContracts.Util.StringUtil.StringContainsCaseInsensitive(commandIdentifier.DisplayName, filterText) || Morph.CSContracts.Util.StringUtil.StringContainsCaseInsensitive(commandIdentifier.MiniHelp, filterText)) {
                return true;
            }
            return false;
        }
        public event Morph.CSContracts.ObjectEventHandler<System.Tuple<string, ActionDescriptor>> ActionSelected;
        protected void RaiseActionSelected(Morph.CSContracts.ObjectEventArgs<System.Tuple<string, ActionDescriptor>> e) {
            ActionSelected?.Invoke(this, e);
        }
        protected void RaiseActionSelected(string catName, ActionDescriptor cmdInvoker) {
            RaiseActionSelected(new Morph.CSContracts.ObjectEventArgs<System.Tuple<string, ActionDescriptor>>(new System.Tuple<string, ActionDescriptor>(catName, cmdInvoker)));
        }
        /// <summary>
        /// Passes the same event args on unchanged, so handlers get the category and descriptor
        /// tuple built by the list.
        /// </summary>
        private void Preview_CommandIdentifierPreview(object sender, Morph.CSContracts.ObjectEventArgs<System.Tuple<string, ActionDescriptor>> e) {
            RaiseActionSelected(e);
        }
    }
}
