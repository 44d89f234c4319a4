using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Workflow;
using Morph.Workflow.FilterProfileColumn;

namespace App.Dialogs
{
    /// <summary>
    /// Column profile menu for text values.
    /// </summary>
    internal sealed class ColumnProfileMenu : ColumnProfileMenuBase
    {
        /// <summary>
        /// Filters rows that contain texts.
        /// </summary>
        private MenuItem ContainsTextsItem;
        /// <summary>
        /// Filters rows that don't contain texts.
        /// </summary>
        private MenuItem NotContainsTextsItem;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ColumnProfileMenu()
        {
            // In the designer the constructor returns early, so the title, description and brush
            // are left unset.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }
            this.SetTitle("Text");
            this.SetDescription("Text values");
            // Color.
            this.SetCountBrush(ColumnProfileControl.TextCountBrush);
        }

        /// <summary>
        /// Called when column profile information is available.
        /// </summary>
        protected override void OnColumnProfileChanged(ColumnProfile columnProfile)
        {
            // Both menu headers show the same text count, formatted into their Contains and
            // NotContains terms.
            this.SetCount(columnProfile.TextCount);
            // Relies on BuildContextMenu having created both items already; otherwise these lines
            // throw.
            this.ContainsTextsItem.Header = Format(Resources.Terms.Contains, columnProfile.TextCount);
            this.NotContainsTextsItem.Header = Format(Resources.Terms.NotContains, columnProfile.TextCount);
        }

        /// <summary>
        /// Appends to context menu.
        /// </summary>
        /// <param name="menu">the menu</param>
        protected override void BuildContextMenu(ContextMenu menu)
        {
            // Contains texts.
            this.ContainsTextsItem = ControlFactory.NewMenuItem(Resources.Terms.Contains, (sender, e) => ActionAccelerator.AddFilterByTypeAction(this.ColumnName, true, false, false, false, false, false), null, null);
            // Not contains texts.
            this.NotContainsTextsItem = ControlFactory.NewMenuItem(Resources.Terms.NotContains, this.NotContainsTextsItem_Click, null, null);
            menu.Items.Add(this.ContainsTextsItem);
            menu.Items.Add(this.NotContainsTextsItem);
        }

        private void NotContainsTextsItem_Click(object sender, RoutedEventArgs e)
        {
            // Same filter as the Contains item, except that the final flag is true, which selects
            // the non-matching rows.
            ActionAccelerator.AddFilterByTypeAction(this.ColumnName, true, false, false, false, false, true);
        }
    }
}
