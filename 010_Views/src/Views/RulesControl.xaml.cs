/*
 * Shows a header link and a list of item links, and reports clicks as strings through the clicked
 * event. A click on the header passes only its own text. A click on a list item passes the header
 * text, a colon and the item's text. Subscribers attach through the Add and Remove methods instead
 * of event syntax.
 */
using Morph.CSContracts;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for RulesControl.xaml
    /// </summary>
    internal sealed partial class LinkPanel : UserControl
    {
        private StringEventHandler clicked;
        private StringEventHandler activated;

        public LinkPanel()
        {
            InitializeComponent();
        }

        public string GetLinkText()
        {
            return linkItem.LinkText;
        }

        public void SetLinkText(string value)
        {
            // Null or empty input falls back to a default caption, so a header set through here is
            // never blank.
            linkItem.LinkText = string.IsNullOrEmpty(value) ? "Define Validations" : value;
        }

        public IEnumerable GetItemsSource()
        {
            return linkList.ItemsSource;
        }

        public void SetItemsSource(IEnumerable value)
        {
            linkList.ItemsSource = value;
        }

        private void LinkLabel_OnLabelClicked(object sender, RoutedEventArgs e)
        {
            // The cast assumes the handler is wired to a LinkTextBlock; any other sender throws
            // InvalidCastException.
            var me = (LinkTextBlock)sender;
            // For example, header "Define Validations" and an item "Range" give the string "Define
            // Validations: Range".
            var tag = GetLinkText() + @": " + me.LinkText;
            RaiseClicked(new StringEventArgs(tag));
        }

        private void LinkLabel_OnLinkClicked(object sender, RoutedEventArgs e)
        {
            var me = (LinkTextBlock) sender;
            // Unlike a label click, only the clicked link's own text is passed, without the header
            // prefix.
            RaiseClicked(new StringEventArgs(me.LinkText));
        }

        public void AddClicked(StringEventHandler handler)
        {
            clicked += handler;
        }

        public void RemoveClicked(StringEventHandler handler)
        {
            clicked -= handler;
        }

        public void AddActivated(StringEventHandler handler)
        {
            activated += handler;
        }

        public void RemoveActivated(StringEventHandler handler)
        {
            activated -= handler;
        }

        protected void RaiseClicked(StringEventArgs args)
        {
            clicked?.Invoke(this, args);
        }

        protected void RaiseActivated(StringEventArgs args)
        {
            activated?.Invoke(this, args);
        }
    }
}
