/*
 * A ComboBox that, once initialized, takes the application's shared style and items panel from
 * resources, and can group its items by a property and show a bold header for each group. Turning
 * grouping on or off changes two things together: WpfUtil handles the grouping, and the GroupStyle
 * collection is updated to match. Required-field validation is handled by DesktopValidationUtil.
 */
namespace Morph.Controls
{
    using Morph.CSContracts.Util;
    using Morph.Util;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    class ComboBoxEx : ComboBox
    {

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // OnInitialized runs after XAML-set properties are applied, so these assignments
            // replace any Style or ItemsPanel given in markup. FindResource throws if either key
            // cannot be found.
            Style = (Style)FindResource("MorphComboBoxStyle");
            ItemsPanel = (ItemsPanelTemplate)FindResource("MorphComboBoxVirtualPanel");
        }


        public void AddGrouping(string propertyName)
        {
            WpfUtil.AddGroupingToItemsControl(this, propertyName);
            // The header style is added together with the grouping, and RemoveGroupings clears
            // both at once.
            GroupStyle.Add(CreateGroupStyle());
        }

        public void RemoveGroupings()
        {
            WpfUtil.RemoveGroupingsFromItemsControl(this);
            GroupStyle.Clear();
        }

        GroupStyle CreateGroupStyle()
        {
            var style = new GroupStyle();

            // The path "Name" resolves against each group object, whose Name is the value its
            // items share. A padding of 1 gives a uniform 1-unit inset on every side.
            var headerFact = CreateGroupTextBlockFactory("Name", 1);
            style.HeaderTemplate = new DataTemplate() { VisualTree = headerFact };

            return style;
        }

        /// <summary>
        /// A null bindingPath makes the binding target the whole data context rather than a
        /// property of it.
        /// </summary>
        FrameworkElementFactory CreateGroupTextBlockFactory(string bindingPath = null, int padding = 0)
        {
            var tbFact = new FrameworkElementFactory(typeof(TextBlock));
            tbFact.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            tbFact.SetValue(TextBlock.PaddingProperty, new Thickness(padding));
            tbFact.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            tbFact.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(bindingPath));
            return tbFact;
        }

        public bool ValidateRequired(string name, Action beforeMessageCallback = null)
        {
            return DesktopValidationUtil.ValidateRequiredComboBox(this, name, beforeMessageCallback);
        }

    }
}
