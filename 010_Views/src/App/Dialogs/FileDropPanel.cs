/*
 * A user control that shows a file browser for a non-local location, replaces it with an error
 * panel when loading fails, and accepts files dragged from the local disk. Browser events call
 * ShowLoading or ShowException, and the retry link undoes the error state and reloads.
 * TryGetDroppedFiles decides whether a drag can be accepted, both for the highlight on drag enter
 * and for the actual drop. An accepted drop opens the files' common directory as a local location
 * and passes it, the file names and paths, and this panel's Location as the target to
 * FileDropHandler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;

namespace App.Dialogs
{
    /// <summary>
    /// Interaction logic for FileDropPanel.xaml
    /// </summary>
    internal sealed partial class FileDropPanel : UserControl
    {
        /// <summary>
        /// Set to true by ShowException and to false by the retry link, and read through HasError.
        /// </summary>
        private bool _hasError;

        public FileDropPanel()
        {
            InitializeComponent();
            errorDisplay.Configure( null, true );
        }

        public bool HasError()
        {
            return _hasError;
        }

        private void SetHasError( bool hasError )
        {
            _hasError = hasError;
        }

        public ILocation Location
        {
            get
            {
                return fileBrowser.Location;
            }
            set
            {
                fileBrowser.Location = value;
            }
        }

        /// <summary>
        /// Cancels the busy message before the browser refreshes; the null-conditional call skips
        /// the refresh when fileBrowser is null.
        /// </summary>
        public void Refresh()
        {
            StopBusy();
            fileBrowser?.Refresh();
        }

        /// <summary>
        /// StartBusy runs first so the loading message is hidden; then the browser is hidden and
        /// the error panel shows the exception.
        /// </summary>
        public void ShowException( Exception exception )
        {
            StartBusy();
            WpfUtil.SetVisibility( false, fileBrowser );
            WpfUtil.SetVisibility( true, errorPanel );
            errorDisplay.ShowError( exception, null, string.Empty );
            SetHasError( true );
        }

        private void FileBrowser_LoadingStarted( object sender, EventArgs e )
        {
            ShowLoading();
        }

        /// <summary>
        /// Reverses ShowException: the browser is shown again, the error panel is hidden, the
        /// display is cleared by passing a null exception, then the browser reloads and the flag is
        /// cleared.
        /// </summary>
        private void RetryLink_Clicked( object sender, EventArgs e )
        {
            StartBusy();
            WpfUtil.SetVisibility( true, fileBrowser );
            WpfUtil.SetVisibility( false, errorPanel );
            errorDisplay.ShowError( null, null, string.Empty );
            fileBrowser.Reload();
            SetHasError( false );
        }

        private void FileBrowser_ErrorOccurred( object sender, ExceptionEventArgs e )
        {
            ShowException( e.GetException() );
        }

        private void FileBrowser_LocationChanging( object sender, EventArgs e )
        {
            ShowLoading();
        }

        /// <summary>
        /// Fills the browser asynchronously once the control has been loaded.
        /// </summary>
        private async void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            await fileBrowser.RefreshAsync();
        }

        /// <summary>
        /// Hides both the browser and the error panel while the busy indicator shows an empty
        /// message; the 200 is passed to ShowMessage as given.
        /// </summary>
        public void ShowLoading()
        {
            WpfUtil.SetVisibility( false, fileBrowser, errorPanel );
            busyIndicator.ShowMessage( string.Empty, 200, null );
        }

        public void StartBusy()
        {
            busyIndicator.HideMessage( true );
        }

        public void StopBusy()
        {
            busyIndicator.CancelMessage();
        }

        /// <summary>
        /// The highlight appears only when TryGetDroppedFiles would accept the drop, so it matches
        /// what UserControl_Drop will do; the parsed lists are not used here.
        /// </summary>
        protected override void OnPreviewDragEnter( DragEventArgs e )
        {
            List<string> fileNames;
            List<string> filePaths;
            string directoryPath;
            if ( TryGetDroppedFiles( e.Data, out fileNames, out filePaths, out directoryPath ) )
                WpfUtil.SetVisibility( true, dropHighlight );

            base.OnDragEnter( e );
        }

        /// <summary>
        /// Hides the highlight on every drag leave, whether or not it was shown.
        /// </summary>
        protected override void OnPreviewDragLeave( DragEventArgs e )
        {
            WpfUtil.SetVisibility( false, dropHighlight );
            base.OnDragLeave( e );
        }

        private async void UserControl_Drop( object sender, DragEventArgs e )
        {
            List<string> fileNames;
            List<string> filePaths;
            string directoryPath;
            if ( !TryGetDroppedFiles( e.Data, out fileNames, out filePaths, out directoryPath ) )
                return;

            WpfUtil.SetVisibility( false, dropHighlight );

            try
            {
                // The partition is looked up from the drive part of the directory that all dropped
                // files share.
                Partition partition = LocalFileSystemLocation.PartitionForDrive( FileSystemUtil.GetDrivePath( directoryPath ) );
                OpenLocationOptions options = OpenLocationOptions.ForPath( directoryPath )
                    .WithPartition( partition.Name )
                    .AddTag<string>( StringTable.Get( 1113127591 ), StringTable.Get( 1113127592 ) );

                // Reuses an already open local location for that directory or opens a new one, and
                // uses it as the source of the drop.
                ILocation sourceLocation = await FileManagerContext.Instance().GetOrOpenLocation( LocationType.Local, options, CancellationToken.None );
                FileDropHandler.HandleDrop( sourceLocation, filePaths, fileNames, Location, Window.GetWindow( this ) );
            }
            catch ( Exception ex )
            {
                // Any failure while opening the source or handling the drop goes to the global
                // handler instead of leaving this async void handler.
                Morph.Global.HandleException( ex, null, null );
            }
        }

        /// <summary>
        /// Checks a FileDrop payload and splits it into file names, full paths and one common
        /// parent directory; false means the drop is not accepted.
        /// </summary>
        private bool TryGetDroppedFiles( IDataObject data, out List<string> fileNames, out List<string> filePaths, out string directoryPath )
        {
            fileNames = new List<string>();
            filePaths = new List<string>();
            // The outputs are set first, so every false return leaves empty lists and an empty
            // directory path.
            directoryPath = string.Empty;

            // Drops are accepted only onto a set, non-local location, and only when the data
            // carries the FileDrop format.
            if ( Location == null || Location.LocationType == LocationType.Local || !data.GetDataPresent( DataFormats.FileDrop ) )
                return false;

            try
            {
                string[] droppedPaths = (string[])data.GetData( DataFormats.FileDrop );
                string firstDirectoryPath = string.Empty;

                for ( int i = 0; i < droppedPaths.Length; i++ )
                {
                    // Shortcuts are resolved before the checks, so a shortcut to a folder rejects
                    // the whole drop just as a folder does.
                    string path = ShortcutHelper.ResolveShortcut( droppedPaths[i] );
                    if ( FileSystemUtil.IsDirectoryPath( path ) )
                        return false;

                    directoryPath = FileSystemUtil.SafeGetDirectoryPath( path );
                    // Every file must share the first file's directory: C:\a\x.txt and C:\a\y.txt
                    // pass with directoryPath C:\a, but adding C:\b\z.txt returns false.
                    if ( i == 0 )
                        firstDirectoryPath = directoryPath;
                    else if ( directoryPath != firstDirectoryPath )
                        return false;

                    fileNames.Add( System.IO.Path.GetFileName( path ) );
                    filePaths.Add( path );
                }

                // An empty path array skips the loop and still returns true, with empty outputs.
                return true;
            }
            catch
            {
                // Any exception, including a failed cast of the FileDrop data, counts as a
                // rejected drop.
                return false;
            }
        }
    }
}
