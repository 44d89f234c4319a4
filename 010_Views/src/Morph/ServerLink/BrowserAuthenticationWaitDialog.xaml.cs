using System;
using System.CodeDom.Compiler;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;



namespace Morph.ServerLink
{
   /// <summary>
   ///    A dialog form that is shown while a browser is launched for authentication.
   /// </summary>
   internal partial class BrowserAuthenticationWaitDialog
   {
      /// <summary>
      ///    Constructor.
      /// </summary>
      public BrowserAuthenticationWaitDialog()
      {
         InitializeComponent();
      }

      public bool WasCancelled { get; private set; }

      protected override void OnInitialized(EventArgs e)
      {
         base.OnInitialized(e);

         ResizeMode = ResizeMode.NoResize;
         SizeToContent = SizeToContent.Manual;
      }

      private void btnCancel_Click(object sender, RoutedEventArgs e)
      {
         WasCancelled = true;
         // Cancel goes to the sign-in task through the shared source; the dialog does not wait for
         // the task to stop.
         _cts?.Cancel();
         Close();
      }

      protected override void OnClosed(EventArgs e)
      {
         // Closing by any means, including Escape or the frame, also cancels the sign-in.
         _cts?.Cancel();
         base.OnClosed(e);
      }

      /// <summary>
      ///    Shows the dialog asynchronously.<br/>
      ///    If Cancel clicked, 'cts' is cancelled and false is returned.<br/>
      ///    If authenticationTask completes, the dialog closes and true is returned.<br/>
      ///    If authenticationTask fails, the dialog closes and the exception is rethrown.
      /// </summary>
      public static async Task<bool> ShowDialogAsync(Task authenticationTask, CancellationTokenSource cts,
         Window owner)
      {
         var dialog = new BrowserAuthenticationWaitDialog();
         dialog.Owner = owner;
         dialog._cts = cts;
         // Shown modeless so the caller's await can continue while the dialog is up.
         dialog.Show();

         try
         {
            await authenticationTask;

            // Close also cancels cts through OnClosed, even after success; the task has already
            // finished by then.
            dialog.Close();
            // A task that ignores cancellation can finish after Cancel was clicked; that still
            // counts as cancelled.
            return !dialog.WasCancelled;
         }
         catch (OperationCanceledException)
         {
            // A cancelled task yields false whether it was cancelled here or elsewhere.
            dialog.Close();
            return false;
         }
         catch (Exception)
         {
            dialog.Close();
            throw;
         }
      }

      private CancellationTokenSource _cts;
   }
}
