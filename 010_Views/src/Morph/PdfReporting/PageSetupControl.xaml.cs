/*
 * Edits a PageSetup object in place: its orientation, its margin, and whether the report's own
 * page setup is used instead. Assigning PageSetup copies its values into the controls. Each
 * control's change handler then writes back to the same object, marks the work area's project as
 * changed and refreshes the selected report designer. A flag raised during the copy keeps the
 * handlers from treating it as a user edit.
 */
using Views;
using Morph.Workflow.WorkArea;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.Wpf.Common.Utils;
using System.Windows.Controls;
using System.Windows;

namespace Morph.PdfReporting
{
    internal partial class PageSetupControl : UserControl
    {
        private PageSetup _pageSetup;
        /// <summary>
        /// True only while ShowProperties writes the controls; the change handlers skip their work
        /// while it is set.
        /// </summary>
        private bool _isShowingProperties = false;

        public PageSetupControl()
        {
            InitializeComponent();
            // The page gives these boxes no options; they take the enums' members in order, as their selected index is cast to the enum.
            ctlOrientation.SetEnumOptionsExcept<PageOrientation>(null);
            ctlMargin.SetEnumOptionsExcept<PageMarin>(null);
        }

        public WorkAreaControl WorkArea { get; set; }

        private void ShowProperties()
        {
            _isShowingProperties = true;

            chkUseReportPageSetup.IsChecked = _pageSetup.UseReportPageSetup;

            // Enum values map to list positions, so an orientation with value 1 selects the second
            // option.
            ctlOrientation.SelectedIndex = (int)_pageSetup.Orientation;
            ctlMargin.SelectedIndex = (int)_pageSetup.Margin;

            _isShowingProperties = false;

            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Must be set before the controls are used, because the handlers and
        /// SetAvailabilityOfControls dereference _pageSetup.
        /// </summary>
        public PageSetup PageSetup
        {
            set 
            {
                _pageSetup = value;
                ShowProperties();
            }

            get { return _pageSetup; }
        }

        private void SetAvailabilityOfControls()
        {
            // Orientation and margin are shown only when the report's own page setup is not used.
            WpfUtil.SetVisibility(!_pageSetup.UseReportPageSetup, tbOrientation, ctlOrientation, tbMargin, ctlMargin);
        }

        private void chkUseReportPageSetup_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (!_isShowingProperties)
            {
                _pageSetup.UseReportPageSetup = chkUseReportPageSetup.IsChecked.Value;
                SetAvailabilityOfControls();
                DoAfterChangeActions();
            }
        }

        private void ctlOrientation_SelectionChanged(object sender, StringEventArgs e)
        {
            if (!_isShowingProperties)
            {
                _pageSetup.Orientation = (PageOrientation)ctlOrientation.SelectedIndex;
                DoAfterChangeActions();
            }
        }

        private void ctlMargin_SelectionChanged(object sender, StringEventArgs e)
        {
            if (!_isShowingProperties)
            {
                _pageSetup.Margin = (PageMarin)ctlMargin.SelectedIndex;
                DoAfterChangeActions();
            }
        }

        /// <summary>
        /// Does nothing without a WorkArea. Otherwise the project is flagged as changed before the
        /// designer refresh is awaited.
        /// </summary>
        private async void DoAfterChangeActions()
        {
            if (WorkArea != null)
            {
                WorkArea.Project.IsChanged = true;
                await WorkArea.ReportTabControl.GetSelectedDesigner().Refresh();
            }
        }
    }
}
