using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts.ServerLink;
using Morph.Wpf.Common.Utils;
namespace Views;

/// <summary>
/// Dialog that applies changed server connection settings and reconnects.
/// </summary>
internal sealed partial class ServerLinkDialog2 : DialogWindowBase
{
   private ServerLink editedServerLink;
   private CancellationTokenSource reconnectCancellation;

   public ServerLinkDialog2()
   {
      InitializeComponent();
   }

   public ServerLink GetServerLink() { return editedServerLink; }
   public void SetServerLink( ServerLink serverLink ) { editedServerLink = serverLink; }

   protected override void OnInitialized( EventArgs e )
   {
      base.OnInitialized( e );

      // Dialog is given a fixed size based on its design
      SizeToContent = SizeToContent.Manual;
   }

   protected override void OnClosing( CancelEventArgs e )
   {
      // Cancels a reconnect still in flight so it does not continue after the dialog closes.
      reconnectCancellation?.Cancel();
      base.OnClosing( e );
   }

   /// <summary>
   /// Initializes status text to reflect changes being made.
   /// </summary>
   private void OnLoaded( object sender, RoutedEventArgs e )
   {
      UpdateStatusText();
   }

   private void OnOkClick( object sender, RoutedEventArgs e )
   {
      ApplyServerSettings();
   }

   private void UpdateStatusText()
   {
      // Changed settings and a space-only change get different explanatory text.
      ModeText.Text = IsChanged() ? LocalizeText( ResourceStrings.ResolveString( 548545680 ) ) : LocalizeText( ResourceStrings.ResolveString( 548545890 ) );

      CurrentSpaceLabel.Text = ServerLinkManager.GetSelectedServerLink().SelectedSpaceName;
      // The server address is shown only when server settings differ; for a space-only change it
      // would match the current one.
      if( IsChanged() )
         CurrentUrlText.Text = ServerLinkManager.GetSelectedServerLink().ServerUrl;

      NewSpaceLabel.Text = GetServerLink().SelectedSpaceName;
      if( IsChanged() )
         NewUrlText.Text = GetServerLink().ServerUrl;
   }

   private async void ApplyServerSettings()
   {
      Mouse.OverrideCursor = Cursors.Wait;

      // Disabling OK stops a second apply from starting while the reconnect is awaited.
      WpfUtil.EnableControls( false, OkButton );

      try
      {
         // A clone is stored so later edits to the dialog's link do not alter the selected link.
         if( IsChanged() )
            ServerLinkManager.SetSelectedServerLink( GetServerLink().Clone() );
         else
            ServerLinkManager.SetSelectedSpaceName( GetServerLink().SelectedSpaceName );

         // Allows cancelling the reconnection when the dialog closes
         reconnectCancellation = new CancellationTokenSource();

         await ServerLinkManager.ReconnectAsync( reconnectCancellation.Token );

         Mouse.OverrideCursor = null;
         // A close during the reconnect ends it without an exception, so the result is set only
         // while the dialog is still shown.
         if( IsVisible )
            DialogResult = true;
      }
      catch( OperationCanceledException )
      {
         Mouse.OverrideCursor = null;
         // The token is cancelled only when the dialog closes, so the result is set only while it is still shown.
         if( IsVisible )
            DialogResult = true;
      }
      catch( Exception e )
      {
         Mouse.OverrideCursor = null;
         // The settings stay applied after a failure; the error replaces the status panel and OK
         // remains disabled.
         ErrorDisplay.ShowError( e, null, string.Empty );

         WpfUtil.SetVisibility( false, RootGrid );
         WpfUtil.SetVisibility( true, ErrorDisplay );
      }
   }

   private bool IsChanged()
   {
      return !ServerLink.AreServerSettingsEqual( ServerLinkManager.GetSelectedServerLink(), GetServerLink() );
   }

   /// <summary>
   /// Displays the dialog for changing Morph server settings.
   /// </summary>
   public static bool ShowServerLinkDialog( ServerLink value, Window owner )
   {
      ServerLinkDialog2 dialog = new ServerLinkDialog2();
      dialog.SetServerLink( value );
      dialog.Owner = owner;
      // ShowDialog returns a nullable bool; this cast assumes it is never null once the dialog
      // closes.
      return (bool)dialog.ShowDialog();
   }
}
