/*
 * An upload window for a location held in _parentLocation, built on BaseWindow, whose state
 * queries and transfer calls it uses while overriding its display hooks. ShowFor creates the
 * window, sets the location and owner, and shows it modelessly. OnWindowLoaded fills captions and
 * shows the location. A click on pcs runs ClickConfigureControls, which fills the folder picker
 * and progress view from the target path and location, then starts the transfer. RefreshVisibility
 * switches panels between idle, downloading and uploading states. The location must be set before
 * loading, because both the load handler and ClickConfigureControls read it.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Dialogs
{
    internal sealed partial class UploadWindow : BaseWindow
    {

            /// <summary>
            /// Set by ShowFor before Show; ClickConfigureControls dereferences it, so it must not
            /// be null by then.
            /// </summary>
            private ILocation _parentLocation = null;

        public UploadWindow()
        {
            InitializeComponent();
            
            // Preselects AppendNumber as the conflict option.
            conflictBox.SetAndSelectItemByTag( OnUploadedFileExists.AppendNumber );           
            // Added once at construction, so refreshes never add another button to the summary
            // box.
            summaryBox.AddIconButton( null, false );
        }

        public ILocation GetLocation() { return _parentLocation; }
        public void SetLocation( ILocation value ) { _parentLocation = value; }

        protected override void OnWindowLoaded()
        {
            txtFilePath.SetCaption( StringTable.Get( 1113112997 ) );
            txtFilePath.SetMessage( StringTable.Get( 1113127082 ), string.Empty );
            initFilePath.SetShortenedCaption( StringTable.Get( 1113112997 ), 7 );
            initFileLocation.ShowLocation( GetLocation() );
            RefreshVisibility();
        }

        protected override void RefreshVisibility()
        {
            // Idle shows pcs and settingsGrid; downloading but not uploading shows driveGrid;
            // uploading shows summaryBox and btnCancel. The states do not overlap, so only one
            // group is visible at a time.
            WpfUtil.SetVisibility( !IsDownloading() && !IsUploading(), pcs, settingsGrid );
            WpfUtil.SetVisibility( IsDownloading() && !IsUploading(), driveGrid );
            WpfUtil.SetVisibility( IsUploading(), summaryBox, btnCancel );
            UpdateOkButton( btnOk );
        }

        protected override void SetSummaryText( string value )
        {
            // Refreshes after the text changes so visibility follows the current transfer state.
            summaryBox.Text = value;
            RefreshVisibility();
        }
        protected override void SetTargetName( string value )
        {
            initFilePath.SetMessage( value, string.Empty );
        }

        protected override void ShowTask( FileTask value )
        {
            fileTaskInfoPanel.SetFileTask( value );
            // The panel is hidden whenever it holds no task.
            WpfUtil.SetVisibility( fileTaskInfoPanel.HasFileTask(), fileTaskInfoPanel );
        }
        protected override void ShowProgress( Morph.DataDrivers.FileManager.Progress.IFileTaskProgress value )
        {
            ShowProgress( progressView, value );
        }

        /// <summary>
        /// Each edit of the target path rewrites the txtFilePath message.
        /// </summary>
        private void filePathControl_TextChanged( object sender, EventArgs e ) { UpdateFileNameText( txtFilePath ); }

        private void pcs_ConfigureControlsClicked( object sender, RoutedEventArgs e )
        {
            ClickConfigureControls();
        }

        private void btnOk_Click( object sender, RoutedEventArgs e )
        {
            CloseWhenNoProcessRunning();
        }

        private void btnCancel_Click( object sender, RoutedEventArgs e )
        {
            CancelOrClose();
        }

        private void progressView_CancelClicked( object sender, EventArgs e )
        {
            CancelTransfer();
        }

        private void fileTaskInfoPanel_CloseClicked( object sender, EventArgs e )
        {
            WpfUtil.SetVisibility( false, fileTaskInfoPanel );
        }

        public string GetTargetPath()
        {
            // Trimmed so surrounding spaces do not reach the file-name and directory extraction.
            return filePathControl.Text.Trim();
        }
        public void SetTargetPath( string value )
        {
            filePathControl.Text = value;
        }

        private void UpdateFileNameText( MessageLog label )
        {
            string fileName = FileSystemUtil.SafeGetFileName( GetTargetPath() );
            // Shows a message with the file name taken from the target path; when no name can be
            // taken, both message parts are cleared.
            if ( !string.IsNullOrEmpty( fileName ) )
            {
                label.SetMessage( "If there is a file with name '{0}' on the server do", fileName );
                return;
            }
            label.SetMessage( string.Empty, string.Empty );
        }

        private void ClickConfigureControls()
        {
            // The picker, progress view and initFilePath are filled before StartTransfer, and
            // visibility is refreshed afterwards so it reflects the state the transfer call
            // leaves.
            string folderPath = FileSystemUtil.SafeGetDirectoryPath( GetTargetPath() );
            folderPicker.ShowFolderPath( folderPath );
            progressView.SetLocationType( LocationTypeMapper.GetDisplayName( GetLocation().LocationType ) );
            progressView.SetLocationPath( GetLocation().DisplayPath );
            UpdateFileNameText( initFilePath );
            initFilePath.ShowMessage();
            StartTransfer( WindowHelper.GetOwnerWindow( this ) );
            RefreshVisibility();
        }

        public static void ShowFor( ILocation location, Window owner )
        {
            UploadWindow dlg = new UploadWindow();
            dlg.SetLocation( location );
            dlg.Owner = owner;
            // Show is modeless and returns immediately; the owner keeps the window above it.
            dlg.Show();
        }
        public static void ShowFor( ConnectionInfo data, Window owner )
        {
            // A null ConnectionInfo opens no window.
            if ( data != null )
            {
                ShowFor( data.Location, owner );
            }
        }
    }
}
