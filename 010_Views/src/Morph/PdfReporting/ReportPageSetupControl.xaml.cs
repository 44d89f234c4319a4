using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.Workflow.WorkArea;

namespace Morph.PdfReporting
{
    /// <summary>
    /// This control allows us to configure the page setup for an Pdf.
    /// </summary>
    ///
    internal partial class ReportPageSetupControl : UserControl
    {
        #region Fields

        private ReportPageSetup _pageSetup;
        /// <summary>
        /// True while the controls are being filled from the model, so their change events do not
        /// write back to it.
        /// </summary>
        private bool _isShowingProperties;

        #endregion

        #region Constructor

        public ReportPageSetupControl()
        {
            InitializeComponent();
            // The page gives these boxes no options; they take the enums' members in order, as their selected index is cast to the enum.
            ctlOrientation.SetEnumOptionsExcept<PageOrientation>(null);
            ctlMargin.SetEnumOptionsExcept<PageMarin>(null);
        }

        public WorkAreaControl WorkArea { get; set; }

        /// <summary>
        /// Setting this fills the controls straight away, so WorkArea should be set first, as both
        /// overview controls do.
        /// </summary>
        public ReportPageSetup PageSetup
        {
            get { return _pageSetup; }
            set
            {
                _pageSetup = value;
                ShowProperties();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copies the model into the controls (the page sizes are listed here, with the model's size selected), as
        /// PageSetupControl does for its page setup; the flag keeps the change handlers from writing back.
        /// </summary>
        private void ShowProperties()
        {
            _isShowingProperties = true;

            cboPageSize.Initialize(_pageSetup.Size);
            ctlOrientation.SelectedIndex = (int)_pageSetup.Orientation;
            ctlMargin.SelectedIndex = (int)_pageSetup.Margin;

            _isShowingProperties = false;
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isShowingProperties)
            {
                _pageSetup.Size = cboPageSize.SelectedEnumValue<PageSize>();
                DoAfterChangeActions();
            }
        }

        private void ctlOrientation_SelectionChanged(object sender, StringEventArgs e)
        {
            if (!_isShowingProperties)
            {
                // The index is cast straight to PageOrientation, so the radio buttons must be in
                // the enum's order. The margin buttons below work the same way.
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
        /// Without a work area the model still changes, but the project is not marked as changed
        /// and the preview does not refresh.
        /// </summary>
        private void DoAfterChangeActions()
        {
            if (WorkArea != null)
            {
                WorkArea.Project.IsChanged = true;
                WorkArea.ReportTabControl.RefreshView();
            }
        }

        #endregion
    }
}
