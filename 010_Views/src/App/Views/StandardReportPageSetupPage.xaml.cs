/*
 * Edits a report's page size, orientation and margin, writing each combo change straight into the
 * ReportPageSetup object handed to SetPageSetup. SetPageSetup must run before the user touches the
 * combos, because the handlers dereference that object. While the combos are being filled,
 * _isInitializing suppresses the handlers so loading does not mark the project as changed. Every
 * user edit then flags the project changed and enables the backstage buttons, provided a report
 * document was set.
 */
namespace App.Views
{
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.PdfReporting;

    /// <summary>
    /// Interaction logic for StandardReportPageSetupPage.xaml
    /// </summary>
    internal sealed partial class StandardReportPageSetupPage : UserControl
    {
        private EndPointViewModel _endPointViewModel;
        private ReportPageSetup _reportPageSetup;
        private bool _isInitializing;

        public StandardReportPageSetupPage()
        {
            InitializeComponent();
        }

        public EndPointViewModel GetReportDocument()
        {
            return _endPointViewModel;
        }

        public void SetReportDocument(EndPointViewModel e)
        {
            _endPointViewModel = e;
        }

        private void InitializeComponents()
        {
            _isInitializing = true;

            PageSizeCombo.Initialize<PageSize>(_reportPageSetup.Size);
            // Orientation and margin are mapped by item index, so each combo's item order must
            // match its enum's numeric values.
            OrientationCombo.SelectedIndex = (int)_reportPageSetup.Orientation;
            MarginCombo.SelectedIndex = (int)_reportPageSetup.Margin;
            
            _isInitializing = false;
        }

        public ReportPageSetup GetPageSetup()
        {
            return _reportPageSetup;
        }

        public void SetPageSetup(ReportPageSetup i)
        {
            _reportPageSetup = i;
            InitializeComponents();
        }

        private void Cmb_size_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!_isInitializing)
            {
                _reportPageSetup.Size = PageSizeCombo.SelectedEnumValue<PageSize>(); 
                SetModelModified();
            }
        }
        
        private void Cb_orientation_SelectionChanged(object sender, StringEventArgs e)
        {
            if (!_isInitializing)
            {
                _reportPageSetup.Orientation = (PageOrientation)OrientationCombo.SelectedIndex;
                SetModelModified();
            }
        }

        private void Cb_margin_SelectionChanged(object sender, StringEventArgs e)
        {
            if (!_isInitializing)
            {
                _reportPageSetup.Margin = (PageMarin)MarginCombo.SelectedIndex;
                SetModelModified();
            }
        }

        private void SetModelModified()
        {
            // Without a report document the setup object is still updated, but nothing is flagged
            // as changed.
            if (GetReportDocument() != null)
            {
                GetReportDocument().GetProject().IsChanged = true;
                GetReportDocument().GetReport().EnableBackstageButtons();
            }
        }
    }
}
