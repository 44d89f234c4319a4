/*
 * A window based on BaseWindow that asks for a new file name at a location. It starts from the
 * name it was opened with and saves only names that pass the template check and differ from that
 * name. The base window's issue and progress state decide which controls are visible. The static
 * ShowWindow overloads create the window, set the original name, location and owner, and show it
 * without blocking.
 */
using Morph.CSContracts.PdfReporting;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;

namespace App.Dialogs
{
    /// <summary>
    /// Interaction logic for FileNameWindow.xaml
    /// </summary>
    internal sealed partial class FileNameWindow : BaseWindow
    {
        /// <summary>
        /// Holds the name the window was opened with; it fills the text box on reset and is used to
        /// reject an unchanged name.
        /// </summary>
        private string _originalName = string.Empty;

        public FileNameWindow()
        {
            InitializeComponent();
            nameTextBox.DisableFileBrowser();
            errorPanel.Configure( null, false );
        }

        public string GetOriginalName()
        {
            return _originalName;
        }

        public void SetOriginalName( string originalName )
        {
            _originalName = originalName;
        }

        /// <summary>
        /// Puts the location bar, the text box and the control visibility back into their starting
        /// state.
        /// </summary>
        protected override void ResetOverride()
        {
            locationBar.SetLocation( Location );
            SetEnteredName( GetOriginalName() );
            UpdateVisibility();
        }

        /// <summary>
        /// When there are issues, only the error panel and the open button show. While work is in
        /// progress without issues, the location bar and the progress grid show. Otherwise the
        /// location bar, save button, message and name box show.
        /// </summary>
        protected override void UpdateVisibility()
        {
            WpfUtil.SetVisibility( !HasIssues(), locationBar );
            WpfUtil.SetVisibility( !IsInProgress() && !HasIssues(), saveButton, messageText, nameTextBox );
            WpfUtil.SetVisibility( IsInProgress() && !HasIssues(), progressGrid );
            WpfUtil.SetVisibility( HasIssues(), errorPanel, openButton );
            UpdateActionButton( actionButton );
        }

        protected override void ShowError( string message )
        {
            errorPanel.Text = message;
            UpdateVisibility();
        }

        protected override void OpenFile( string htmlContent )
        {
            fileOperator.SetTextBoxText( htmlContent, string.Empty );
        }

        protected override void ShowTask( FileTask fileMetadata )
        {
            fileTaskPanel.SelectMetadata( fileMetadata );
            WpfUtil.SetVisibility( fileTaskPanel.HasSelection(), fileTaskPanel );
        }

        /// <summary>
        /// The template HTML check runs first. After that, a name that equals the original once
        /// trimmed, for example " report.pdf " against "report.pdf", puts the focus back on the
        /// text box and shows an info message.
        /// </summary>
        private bool ValidateName()
        {
            if ( !nameTextBox.ValidateTemplateHtml( Strings.Report, false, null, false ) )
                return false;

            if ( GetEnteredName() == GetOriginalName() )
            {
                nameTextBox.Focus();
                MessageBoxService.ShowInfo( Strings.SelectNewTemplate, this );
                return false;
            }

            return true;
        }

        private void Save()
        {
            if ( !ValidateName() )
                return;

            // The operator text is set from a string table entry together with the original name
            // before StartSave receives this window's context.
            fileOperator.SetTextBoxText( StringTable.Get( 1113112704 ), GetOriginalName() );
            StartSave( WindowHelper.GetContext( this ) );

            // Refreshes visibility after StartSave, so the progress grid replaces the entry
            // controls if the base window now reports progress.
            UpdateVisibility();
        }

        private void SaveButton_Click( object sender, RoutedEventArgs e )
        {
            Save();
        }

        private void OpenButton_Click( object sender, RoutedEventArgs e )
        {
            OpenInEditor();
        }

        private void ActionButton_Click( object sender, RoutedEventArgs e )
        {
            RunAction();
        }

        private void FileTaskPanel_CloseRequested( object sender, EventArgs e )
        {
            WpfUtil.SetVisibility( false, fileTaskPanel );
        }

        /// <summary>
        /// Trimmed, so added surrounding whitespace never counts as a new name.
        /// </summary>
        public string GetEnteredName()
        {
            return nameTextBox.Text.Trim();
        }

        public void SetEnteredName( string name )
        {
            nameTextBox.Text = name;
        }

        /// <summary>
        /// Opens the window without blocking, owned by parentWindow.
        /// </summary>
        public static void ShowWindow( ILocation location, string fileName, Window parentWindow )
        {
            FileNameWindow fileNameWindow = new FileNameWindow();
            fileNameWindow.SetOriginalName( fileName );
            fileNameWindow.Location = location;
            fileNameWindow.Owner = parentWindow;
            fileNameWindow.Show();
        }

        public static void ShowWindow( ConnectionInfo fileTask, Window parentWindow )
        {
            // Does nothing when the task or its file is missing.
            if ( fileTask == null || fileTask.GetTaskFile() == null )
                return;

            ShowWindow( fileTask.Location, fileTask.GetTaskFile().NameWithExtension, parentWindow );
        }
    }
}
