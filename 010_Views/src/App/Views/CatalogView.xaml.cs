/*
 * Hosts a catalog directory picker with an action button and a secondary button, and passes the
 * embedded controller's selection outward. Selection changes from the controller go back through
 * SetSelectedDirectory, so the action button is enabled only while a directory is selected, and
 * are then reported through DirectorySelected. The action button only raises Requested. The
 * secondary button asks for a pattern name, copies the controller's lookup into the catalog under
 * that name, and on success reports the controller's current selection.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for CatalogView.xaml
    /// </summary>
    internal sealed partial class CatalogView : Grid
    {
        public CatalogView( )
        {
            InitializeComponent( );
        }

        /// <summary>
        /// The enabled state depends only on whether the controller reports a selected directory.
        /// It is rechecked on load and after each SetSelectedDirectory call.
        /// </summary>
        private void EnableGenerateButton( )
        {
            WpfUtil.EnableControls(
                    GetSelectedDirectory( ) != null,
                    actionButton );
        }

        private void CatalogView_Loaded( object sender, RoutedEventArgs e )
        {
            EnableGenerateButton( );
        }

        private void catalogController_SelectionChanged( object sender, EventArgs e )
        {
            // Going through SetSelectedDirectory, and not only raising the event, keeps the action
            // button's enabled state in step with the new selection.
            SetSelectedDirectory( catalogController.GetSelectedDirectory( ) );
            OnDirectorySelected( catalogController.GetSelectedDirectory( ) );
        }

        /// <summary>
        /// Fires whenever the user clicks the action button.
        /// </summary>
        public event EventHandler Requested;

        public event ObjectEventHandler<CatalogDirectory> DirectorySelected;

        private void actionButton_Click( object sender, RoutedEventArgs e )
        {
            OnRequested( EventArgs.Empty );
        }

        private async void secondaryButton_Click( object sender, RoutedEventArgs e )
        {
            var catalogDirectory = await GetNewCatalogDirectoryAsync( );
            // The awaited result is a success flag, not a directory. On success the event carries
            // whatever the controller reports as selected after the copy.
            if (catalogDirectory)
                OnDirectorySelected( catalogController.GetSelectedDirectory( ) );
        }

        private async Task<Boolean> GetNewCatalogDirectoryAsync( )
        {
            var patternName = String.Empty;
            // The && short-circuits, so the copy runs only when the dialog returns true.
            // Cancelling the dialog yields false without touching the catalog.
            if (InputDialog.ShowDialog(
                    ref patternName,
                    Strings.EnterPatternName,
                    100,
                    true,
                    false,
                    owner: Window.GetWindow( this ) )
                && await Handler.CopyToCatalogAsync( catalogController.GetLookup( ),
                                 patternName,
                                 Window.GetWindow( this ) ) )
                return true;

            return false;
        }

        public CatalogDirectory GetSelectedDirectory( )
        {
            return catalogController.GetSelectedDirectory( );
        }

        public void SetSelectedDirectory( CatalogDirectory directory )
        {
            catalogController.SetSelectedDirectory( directory );
            EnableGenerateButton( );
        }

        /// <summary>
        /// The null-conditional invoke does nothing when no handler is attached.
        /// </summary>
        protected void OnDirectorySelected( ObjectEventArgs<CatalogDirectory> e ) =>
            DirectorySelected?.Invoke( this, e );

        protected void OnDirectorySelected( CatalogDirectory cat ) =>
            OnDirectorySelected( new ObjectEventArgs<CatalogDirectory>( cat ) );

        protected void OnRequested( EventArgs e ) =>
            Requested?.Invoke( this, e );
    }
}
