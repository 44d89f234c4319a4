/*
 * Dialog that edits an input file definition through its view model, which holds all of the
 * dialog's state; the Get/Set pairs only forward to it. ShowInputFileDialog creates the window,
 * pushes the definition, metadata set and working directory into the view model, shows it modally
 * over the given owner and reports whether the user accepted. On load the view model sets up its
 * folder path. OK closes the dialog only after the view model saves successfully.
 */
#nullable enable

using System;
using System.Windows;

using Morph.Purchase;
using Morph.Licensing;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using static Morph.Licensing.LicenseManager;

namespace Views
{
    internal sealed partial class InputFileDialog : DialogWindowBase
    {
        public InputFileDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires during ShowDialog, after the Set calls in ShowInputFileDialog, so the
            // view model already holds the definition and working directory when it sets up the
            // folder path.
            ViewModel.InitializeFolderPath();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Let xaml control sizing
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        private void m_btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false result leaves DialogResult unset, so the window stays open for the user
                // to correct the input.
                if (ViewModel.TrySaveDefinition())
                {
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the save are shown to the user, and the dialog stays open
                // because DialogResult is not set.
                DialogWindowBase.ReportError(ex, null);
            }
        }

        public InputFileDefinition GetInputFile() { return ViewModel.GetFileDefinition(); }
        public void SetInputFile(InputFileDefinition value) { ViewModel.SetFileDefinition(value); }

        public MetaDataset GetMetaDataset() { return ViewModel.GetMetaDataset(); }
        public void SetMetaDataset(MetaDataset value) { ViewModel.SetMetaDataset(value); }

        /// <summary>
        /// Reads and writes the view model's filter pattern; ShowInputFileDialog passes the working
        /// directory in through this setter.
        /// </summary>
        public string GetFilePath() { return ViewModel.GetFilterPattern(); }
        public void SetFilePath(string value) { ViewModel.SetFilterPattern(value); }

        public InputFileDefinitionMode GetInputFileMode() { return ViewModel.GetMode(); }
        public void SetInputFileMode(InputFileDefinitionMode value) { ViewModel.SetMode(value); }

        /// <summary>
        /// Maps to the view model's include-file-paths setting.
        /// </summary>
        public bool GetIsFlagSet() { return ViewModel.GetIncludeFilePaths(); }
        public void SetIsFlagSet(bool value) { ViewModel.SetIncludeFilePaths(value); }

        public static bool ShowInputFileDialog(InputFileDefinition? inputDef, MetaDataset? relevantMetaDataset, string? workingDirectory, Window window)
        {
            var wndw = new InputFileDialog();

            wndw.SetInputFile(inputDef);
            wndw.SetMetaDataset(relevantMetaDataset);
            wndw.SetFilePath(workingDirectory);

            wndw.Owner = window;
            // Returns true only when OK completed a successful save; Cancel and closing the window
            // give false and put back the file names a folder change cleared.
            var savedNames = inputDef != null ? new System.Collections.Generic.List<string>(inputDef.FileNames) : null;
            // Blocks until the window closes; m_btnOk_Click sets DialogResult to true after a
            // successful save.
            bool accepted = (bool)wndw.ShowDialog();
            if (!accepted && inputDef != null && savedNames != null)
            {
                // Clears and refills the same list instance rather than replacing it, so code
                // holding a reference to inputDef.FileNames sees the restored names.
                inputDef.FileNames.Clear();
                foreach (string name in savedNames)
                    inputDef.FileNames.Add(name);
            }
            return accepted;
        }
    }
}
