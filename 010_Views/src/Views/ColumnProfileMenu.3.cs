/*
 * Builds a two-item context menu that filters a column by its error values, with one item keeping
 * them and one removing them, and relabels both items from a column profile's error count.
 * BuildMenuItems creates the items and stores them in fields that the profile override later
 * rewrites, so the menu must be built before any profile is applied.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;

namespace Views
{
    internal sealed class ColumnProfileMenu: ProfileMenuBase
    {
        #region Instance fields

        private MenuItem keepErrorsMenuItem;

        private MenuItem removeErrorsMenuItem;

        #endregion

        #region Constructors

        public ColumnProfileMenu()
        {
            // In design mode all the resource-backed setup below is skipped.
            bool flag = WpfUtil.IsDesignMode();
            if (!flag)
            {
                pwb(ResourceStrings.hzz(-1197648528));
                pwd(ResourceStrings.hzz(-1197489230));
                pwh(Morph.Workflow.FilterProfileColumn.ColumnProfileControl.ErrorCountBrush);
            }
        }

        #endregion

        #region Overridden members

        /// <summary>
        /// Dereferences both menu-item fields, so BuildMenuItems must already have run.
        /// </summary>
        protected override void __n0458fc0abef40f0f792402cd(Morph.FSContracts.ColumnProfile profile)
        {
            pwf(profile.ErrorCount);
            // The headers are rebuilt from the same resource keys used when the items were
            // created, now combined with the current error count.
            keepErrorsMenuItem.Header = pvz(ResourceStrings.hzz(-1197547221), profile.ErrorCount);
            removeErrorsMenuItem.Header = pvz(ResourceStrings.hzz(-1197547253), profile.ErrorCount);
        }

        #endregion

        #region Non-public members

        protected override void BuildMenuItems(ContextMenu menu)
        {
            keepErrorsMenuItem = ControlFactory.hvd(ResourceStrings.hzz(-1197547221), new RoutedEventHandler(this.OnKeepErrorsClick), null, null);
            removeErrorsMenuItem = ControlFactory.hvd(ResourceStrings.hzz(-1197547253),
                         delegate(object sender, RoutedEventArgs e)
                         {
                             // Differs from the keep-errors action only in its last argument,
                             // which is true here and false there.
                             ActionAccelerator.AddFilterByTypeAction(ColumnName, false, false, false, true, false, true);
                         }, null,
                         null);
            menu.Items.Add(keepErrorsMenuItem);
            menu.Items.Add(removeErrorsMenuItem);
        }

        private void OnKeepErrorsClick(object sender, RoutedEventArgs e)
        {
            ActionAccelerator.AddFilterByTypeAction(ColumnName, false, false, false, true, false, false);
        }

        #endregion
    }
}
