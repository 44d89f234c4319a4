/*
 * Extends ComboBox so its items can be shown in groups under bold headers. On initialization it
 * takes its Style and ItemsPanel from resources looked up by key. AddGrouping adds a grouping to
 * the items and a matching header style, and RemoveGroupings clears both. SelectMatching delegates
 * to a shared selected-value check.
 */
using System.Windows.Controls;
using System;
using System.Windows;
using Morph.CSContracts.Util;

namespace App.Views
{
    internal class GroupedComboBox : ComboBox
    {
        public GroupedComboBox()
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // FindResource throws if the key is not found in the resource tree, so both resources
            // must be reachable once the control is initialized.
            this.Style = (Style)this.FindResource(StringLookup.Get(1634166880));
            this.ItemsPanel = (ItemsPanelTemplate)this.FindResource(StringLookup.Get(1634166857));
        }

        public void AddGrouping(string resourceKey)
        {
            WpfUtil.AddGroupingToItemsControl(this, resourceKey);
            // Each call appends another GroupStyle. Calling it twice without RemoveGroupings
            // stacks header styles.
            GroupStyle.Add(CreateGrouping());
        }

        public void RemoveGroupings()
        {
            WpfUtil.RemoveGroupingsFromItemsControl(this);
            GroupStyle.Clear();
        }

        private GroupStyle CreateGrouping()
        {
            GroupStyle cboGroupStyle = new GroupStyle();
            DataTemplate template = new DataTemplate();
            // Each header is a TextBlock whose Text is bound to the property named by this key on
            // the group object, with a padding of 1.
            FrameworkElementFactory factoryTextName = CreateGroupFactory(StringLookup.Get(1634178178), 1);
            template.VisualTree = factoryTextName;
            cboGroupStyle.HeaderTemplate = template;
            return cboGroupStyle;
        }

        private FrameworkElementFactory CreateGroupFactory(string propertyName, int padding)
        {
            FrameworkElementFactory factoryTextName = new FrameworkElementFactory(typeof(TextBlock));
            factoryTextName.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            // A padding of 1 becomes Thickness(1), meaning 1 unit on all four sides.
            factoryTextName.SetValue(TextBlock.PaddingProperty, new Thickness(padding));
            factoryTextName.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            System.Windows.Data.Binding bindingText = new System.Windows.Data.Binding(propertyName);
            factoryTextName.SetBinding(System.Windows.Controls.TextBlock.TextProperty, bindingText);
            return factoryTextName;
        }

        public bool SelectMatching(string label, Action resolveFunction)
        {
            // Returns the result of the shared validation helper for this combo box, using the
            // given label and callback.
            return TextBoxBehaviors.ValidateSelectedValues(this, label, resolveFunction);
        }
    }
}
