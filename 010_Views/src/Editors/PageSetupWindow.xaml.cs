/*
 * Shows a modal dialog that edits a PageSetup's size, orientation and margin. SetPageSetup must
 * run before the dialog is shown, since it fills the controls from the object, and the object is
 * written back only when OK is clicked. Orientation and margin are stored as combo indexes cast to
 * and from their enums, so each box's item order must match its enum's values.
 */
namespace Editors {
    internal sealed partial class PageSetupWindow : DialogWindowBase {
        private Morph.CSContracts.Reporting.PageSetup pageSetup;
        public PageSetupWindow() {
            InitializeComponent();
            Loaded += PageSetupWindow_Loaded;
        }
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            // Height follows the content while the width stays as set.
            SizeToContent = System.Windows.SizeToContent.Height;
        }
        private void PageSetupWindow_Loaded(object sender, System.EventArgs e) {
            // Done in Loaded, once the window is shown.
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
        }
        private void LoadPageSetupToControls() {
            SizeComboBox.Initialize<Morph.CSContracts.PageSize>(pageSetup.Size);
            OrientationBox.SelectedIndex = (int)pageSetup.Orientation;
            MarginBox.SelectedIndex = (int)pageSetup.Margin;
        }
        private void SavePageSetupFromControls() {
            pageSetup.Size = SizeComboBox.SelectedEnumValue<Morph.CSContracts.PageSize>();
            pageSetup.Orientation = (Morph.CSContracts.PageOrientation)OrientationBox.SelectedIndex;
            pageSetup.Margin = (Morph.CSContracts.PageMarin)MarginBox.SelectedIndex;
        }
        public Morph.CSContracts.Reporting.PageSetup GetPageSetup() {
            return pageSetup;
        }
        public void SetPageSetup(Morph.CSContracts.Reporting.PageSetup value) {
            pageSetup = value;
            LoadPageSetupToControls();
        }
        /// <summary>
        /// Returns ShowDialog().Value, so true only after OK; on any other close the passed
        /// PageSetup keeps its values.
        /// </summary>
        public static bool EditPageSetup(Morph.CSContracts.Reporting.PageSetup pageSetup) {
            PageSetupWindow selectSetupForm = new PageSetupWindow();
            selectSetupForm.SetPageSetup(pageSetup);
            return selectSetupForm.ShowDialog().Value;
        }
        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            SavePageSetupFromControls();
            // Setting DialogResult closes the modal dialog after the values have been saved.
            DialogResult = true;
        }
    }
}
