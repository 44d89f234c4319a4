/*
 * Shows a list of hyperlink items and reports which one the user clicked through LinkSelected.
 * SetItems decides visibility: the items control is shown only when there are items, and the
 * filter text box is shown only when there are none and it already holds text. A click passes the
 * link's Tag, or its LinkText when the tag is null, as the event argument.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for HyperlinkSelector.xaml
    /// </summary>
    internal sealed partial class HyperlinkSelector : UserControl
    {
        public event ObjectEventHandler? LinkSelected;

        public HyperlinkSelector()
        {
            InitializeComponent();
        }

        public void SetItems(IEnumerable<HyperlinkSelectorItem>? selectorItems)
        {
            var hasSelectorItems = !(CollectionUtil.IsEnumerableNullOrEmpty(selectorItems));
            WpfUtil.SetVisibility(hasSelectorItems, HyperlinkItemsControl);
            // For example, an empty list with filter text "abc" shows the filter box, while any
            // non-empty list hides it.
            WpfUtil.SetVisibility(!hasSelectorItems && !string.IsNullOrEmpty(GetFilterText()), PossiblePickTextBoxWpfNG);
            HyperlinkItemsControl.ItemsSource = selectorItems;
        }
        
        public void ClearItems()
        {
            // Passing null hides the items control and clears its source.
            SetItems(null);
        }

        private void LinkText_Click(object sender, RoutedEventArgs e)
        {
            LinkText_Click((LinkTextBlock)sender);
        }

        private void LinkText_Click(LinkTextBlock linkText)
        {
            var tag = linkText.Tag;
            // A non-null Tag wins over the displayed text, so subscribers receive whatever object
            // was attached to the item.
            OnLinkSelected(new ObjectEventArgs(tag ?? linkText.LinkText));
        }

        public string GetFilterText()
        {
            return PossiblePickTextBoxWpfNG.Text;
        }

        public void SetFilterText(string origin)
        {
            PossiblePickTextBoxWpfNG.Text = origin;
        }

        protected void OnLinkSelected(ObjectEventArgs e)
        {
            LinkSelected?.Invoke(this, e);
        }

    }

}
