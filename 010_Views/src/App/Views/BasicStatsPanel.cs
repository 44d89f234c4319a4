/*
 * Shows a column profile's error count and adds two context-menu entries that open the column
 * filter window for the panel's column. BuildContextMenu creates the two menu items and stores
 * them in fields. OnProfileChanged later rewrites their headers and the error count from each new
 * profile.
 */
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace App.Views
{
    /// <summary>
    /// Just the basic stats of a profile for a column
    /// </summary>
    sealed class BasicStatsPanel : ProfileSummaryPanelBase
    {
        #region fields
        MenuItem _miViewErrors;
        MenuItem _miRunProfilerOnColumn;
        #endregion

        public BasicStatsPanel()
            : base()
        {
            // In design mode the constructor returns before the setters run, so the designer shows
            // the panel without these texts.
            if (WpfUtil.IsDesignMode())
                return;

            SetSelectionReason(Strings.MsgManySelectedCollectiveStatsWhenNoDBRunTheProfilerPrefix);
            SetErrorText(Strings.MsgCollectiveErrors);
            SetNameVisibility(ColumnMenuDefaults.GetSingleSelected());
        }

        protected override void OnProfileChanged(ColumnProfile e)
        {
            SetErrorCount(e.ErrorCount);
            // Both headers are rebuilt through GetErrorMenuItem from the profile's error count.
            // These fields are assigned only in BuildContextMenu, so this method relies on that
            // having run first.
            _miViewErrors.Header = GetErrorMenuItem(Strings.ColMenuViewErrors, e.ErrorCount);
            _miRunProfilerOnColumn.Header = GetErrorMenuItem(Strings.ColMenuRunProfilerOnColumn, e.ErrorCount);
        }

        protected override void BuildContextMenu(ContextMenu cm)
        {
            // The two menu actions pass the same arguments to OpenWindow except the last flag,
            // which is false here and true in RunProfilerOnColumn.
            _miViewErrors = ControlFactory.CreateMenuItem(Strings.ColMenuViewErrors, (o, rea) => ColumnFilterService.OpenWindow(ColumnName, false, false, false, true, false, false), null, null);
            _miRunProfilerOnColumn = ControlFactory.CreateMenuItem(Strings.ColMenuRunProfilerOnColumn, RunProfilerOnColumn, null, null);

            cm.Items.Add(_miViewErrors);
            cm.Items.Add(_miRunProfilerOnColumn);
        }

        void RunProfilerOnColumn(object sender, System.Windows.RoutedEventArgs e)
        {
            ColumnFilterService.OpenWindow(ColumnName, false, false, false, true, false, true);
        }
    }
}
