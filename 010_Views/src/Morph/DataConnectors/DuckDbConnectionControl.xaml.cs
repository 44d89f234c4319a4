/*
 * Edits the database file path of a DuckDB connector and can create a new database file.
 * ShowProperties fills the path box from the connector, and Validate checks it. ApplyTo writes the
 * trimmed path to the database connector the host passes in. The Create button saves a new file
 * and puts its path into the path box, relative to the project file where possible.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using System;
using System.Windows;
using Microsoft.Win32;
using Views;

namespace Morph.DataConnectors
{
    /// <summary>
    /// Interaction logic for DuckDbConnectionControl.xaml
    /// </summary>
    internal partial class DuckDbConnectionControl : DataConnectorEditorBase
    {
        public DuckDbConnectionControl()
        {
            InitializeComponent();
        }
        public DuckDbDataConnector? CastedDataConnector
        {
            // A hard cast: a connector of another type throws InvalidCastException instead of
            // giving null.
            get { return (DuckDbDataConnector?)DataConnector; }
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            var fileName = FileDialogService.ShowSaveFile(
                Strings.SaveDatabaseFileDialogTitle,
                DuckDbDataConnector.DefaultDucDbExtension,
                DuckDbDataConnector.DefaultDataFileFilter,
                null,
                true,
                Window.GetWindow(this));
            if (string.IsNullOrEmpty(fileName) == false)
            {
                try
                {
                    var ext = FileSystemUtil.SafeGetExtension(fileName).ToLower();
                    // Example: choosing sales.csv gives an extension that is neither accepted one,
                    // so the default DuckDB extension is appended to the full name.
                    if (HelperUtil.IsOneOf(ext, DuckDbDataConnector.DefaultDucDbExtension, DuckDbDataConnector.DefaultDbExtension) == false)
                    {
                        fileName = fileName + DuckDbDataConnector.DefaultDucDbExtension;
                    }
                    DuckDbDataConnector.CreateDatabaseFile(fileName, true);
                    // Shown relative to the project file when a relative path can be formed.
                    FileName = PathRelativizer.TryGetRelativePath(fileName, Global.Project.FilePath);
                }
                catch (Exception ex)
                {
                    // A failure while creating the file leaves the path box unchanged.
                    MessageDialogs.ShowError(string.Format(Strings.CreatingDuckDbErrorMessage, ex.Message), this);
                }
            }
        }

        public override void ShowProperties()
        {
            FileName = CastedDataConnector!.FileName;
        }

        /// <summary>
        /// The cast throws if the host passes a connector that is not a DuckDB connector.
        /// </summary>
        public override void ApplyTo(DbDataConnectorBase dataConnector)
        {
            ((DuckDbDataConnector)dataConnector).FileName = FileName;
        }

        public override bool Validate(Action? beforeMessageCallback = null)
        {
            if (ctlFileName.ValidateInput(true, beforeMessageCallback) == false)
            {
                return false;
            }
            return true;
        }

        private string? FileName
        {
            // Returns the trimmed text, which is what ApplyTo stores.
            get { return ctlFileName.GetTrimmedText(); }
            set { ctlFileName.SetPathText(value); }
        }
    }
}
