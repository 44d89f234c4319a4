/*
 * Edits a project's documentation settings: the head and body insert texts, the appendix threshold
 * and the table order. The window location is read from configuration during initialization and
 * saved whenever the window closes. On load, the threshold choices are bound and the controls are
 * filled from Project, which must be set before the window loads. Generate writes the control
 * values back only if at least one differs, marks the project changed and closes with a true
 * result. A threshold of 0 means no appendices, while a positive threshold selects an entry in the
 * combo box.
 */
namespace Morph
{
    using System;
    using System.Collections.Generic;
    using Util;
    using Controls;
    using CSContracts;
    using System.Windows;
    using System.Windows.Controls;
    using Views;
    using Wpf.Common.Utils;

    internal partial class DocumentationDialog : DialogWindowBase
    {
        /// <summary>
        /// These are the threshold choices; a stored value that is not in this list falls back to
        /// the first entry, 5.
        /// </summary>
        private readonly List<int> _appendixThresholds;

        public DocumentationDialog()
        {
            _appendixThresholds = [5,10, 20, 40, 100];
            InitializeComponent();
        }

        /// <summary>
        /// ShowProperties and Apply both dereference this, so it must be assigned before the window
        /// loads.
        /// </summary>
        public Project Project { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            SizeToContent = SizeToContent.Manual;

            ReadSettings();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The location is saved on every close, whether the user generated or cancelled.
            SaveSettings();

            base.OnClosing(e);
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // The items are bound before ShowProperties, so the threshold setter can find and
            // select an entry.
            cboAppendixThreshold.ItemsSource = _appendixThresholds;
            ShowProperties();
        }

        private void ShowProperties()
        {
            DocumentationHeadInsertText = Project.DocumentationHeadInsertText;
            DocumentationBodyInsertText = Project.DocumentationBodyInsertText;
            DocumentationAppendixThreshold = Project.DocumentationAppendixThreshold;
            DocumentationTableOrder = Project.DocumentationTableOrder;
            // This runs after the threshold setter has checked a radio button, so the combo box's
            // enabled state matches it.
            SetAvailabilityOfControls();
        }

        private void Apply()
        {
            // Something has changed
            if (Project.DocumentationHeadInsertText != DocumentationHeadInsertText
                || Project.DocumentationBodyInsertText != DocumentationBodyInsertText
                || Project.DocumentationAppendixThreshold != DocumentationAppendixThreshold
                || Project.DocumentationTableOrder != DocumentationTableOrder)
            {
                // The values are written only when one differs, so an unchanged Generate leaves
                // IsChanged untouched.
                Project.DocumentationHeadInsertText = DocumentationHeadInsertText;
                Project.DocumentationBodyInsertText = DocumentationBodyInsertText;
                Project.DocumentationAppendixThreshold = DocumentationAppendixThreshold;
                Project.DocumentationTableOrder = DocumentationTableOrder;
                Project.IsChanged = true;
            }
        }

        private int DocumentationAppendixThreshold
        {
            get
            {
                // The radio button decides: 0 is returned regardless of what the combo box still
                // has selected.
                if (rbNoAppendices.IsChecked==true)
                    return 0;
                
                return (int)cboAppendixThreshold.SelectedItem;
            }
            set
            {
                // Zero or a negative value selects no appendices, while the combo box is still
                // pointed at the project's stored threshold.
                if (value <= 0)
                {
                    cboAppendixThreshold.SelectedItem = Project.DocumentationAppendixThreshold;
                    rbNoAppendices.IsChecked = true;
                }
                else
                {
                    // For example, 20 gives index 2, while 15 is not in the list and gives -1,
                    // which becomes 0 and selects 5.
                    var index = _appendixThresholds.IndexOf(value);
                    if (index == -1) index = 0;
                    cboAppendixThreshold.SelectedIndex = index;
                    rbAppendices.IsChecked = true;
                }
            }
        }
        private DocumentationTableOrder DocumentationTableOrder
        {
            get { return cboTableOrder.SelectedEnumValue<DocumentationTableOrder>(); }
            set { cboTableOrder.Initialize(value); }
        }

        private string DocumentationHeadInsertText
        {
            get { return txtHead.Text; }
            set { txtHead.Text = value; }
        }

        private string DocumentationBodyInsertText
        {
            get { return txtBody.Text; }
            set { txtBody.Text = value; }
        }

        private void SetAvailabilityOfControls()
        {
            // The combo box can be used only while the appendices option is checked.
            cboAppendixThreshold.IsEnabled = rbAppendices.IsChecked.Value;
        }

        private void rbAppendices_Checked(object sender, RoutedEventArgs e)
        {
            // When switching to appendices with nothing selected, the setter applies a default of
            // 10 (index 1) and re-checks rbAppendices.
            if (cboAppendixThreshold.SelectedItem == null)
            {
                if (rbAppendices.IsChecked.Value)
                    DocumentationAppendixThreshold = 10;
            }
            SetAvailabilityOfControls();
        }

        private void rbNoAppendices_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            // Apply runs before DialogResult is set, because setting DialogResult closes the
            // window, and OnClosing then saves the location.
            Apply();
            DialogResult = true;
        }

        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocation(this, Global.Configuration.DocumentationDialogLocation);
        }

        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocation(this, Global.Configuration.DocumentationDialogLocation);
        }
    
        // ***************************************************************
        // Show Modal Dialog Box
        // ***************************************************************

        /// <summary>
        ///     Shows the modal dialog box.
        /// </summary>
        /// <returns>The dialog result.</returns>
        public static bool ShowDocumentationDialog(Project proj, Window? owner = null)
        {
            var dialog = new DocumentationDialog { Owner = owner, Project = proj};
            // This returns true only when Generate closed the dialog; any other close returns
            // false.
            return dialog.ShowDialog().Value;
        }
    }
}
