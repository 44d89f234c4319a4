using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Morph;
using Morph.Ai;
using Morph.CSContracts;
using Morph.Wpf.Common;

namespace Views
{
	/// <summary>
	/// Interaction logic for CommandProcessorOneDriveRendabexView.xaml
	/// </summary>
	internal sealed partial class FeedbackPanel
	{
		private MorphAiServiceClient? _aiClient;

		public event EventHandler? FeedbackSent;

		protected void OnFeedbackSent(EventArgs e)
		{
			FeedbackSent?.Invoke(this, e);
		}
		
		public FeedbackPanel()
		{
			InitializeComponent();
		}

		public MorphAiServiceClient? GetAiServiceClient()
        {
			return this._aiClient;
        }

		public void SetAiServiceClient(MorphAiServiceClient aiClient)
        {
			this._aiClient = aiClient;
		}

		/// <summary>
		/// Async void because it is a click handler; SendQuickFeedback catches its own errors, so
		/// none escape here.
		/// </summary>
		private async void ButtonTryOutFeedback_OnClick(object sender, RoutedEventArgs e)
		{
			// call event handler, if necessary
			if (await SendQuickFeedback())
			{
				// Subscribers hear only of feedback that reached the service; unavailable service,
				// cancel and failures raise nothing.
				OnFeedbackSent(EventArgs.Empty);
			}
		}

		private async void ButtonNegativeExample_OnClick(object sender, RoutedEventArgs e)
		{
			// call event handler, if necessary
			if (await SendDetailedFeedback())
			{
				OnFeedbackSent(EventArgs.Empty);
			}
		}

		private async Task<bool> SendQuickFeedback()
		{
			// call service and update Ui controls
			try
			{
				// check whether the service is available
				if (!this._aiClient!.IsFeedbackAvailable(MorphAiServiceFeedbackExampleName))
				{
					// Returns before IsEnabled is cleared, so the panel stays usable; the finally
					// block still sets it to true.
					Dialogs.ShowError(MessageBoxTextFeedbackNotAvailable, Window.GetWindow(this));
					return false;
				}

				// disable the buttons while the service is called
				this.IsEnabled = false;

				// call the service
				await this._aiClient.SendFeedback(MorphAiServiceFeedbackExampleName, true, String.Empty);
				// Shown only after SendFeedback completes; a thrown error skips it and goes to the
				// error dialog instead.
				Dialogs.Show(MessageBoxContentPositiveFeedbackSuccessfull, Window.GetWindow(this));

				return true;
			}
			catch (Exception ex)
			{
				// The service error text follows the prefix so the user sees why the call failed.
				Dialogs.ShowError(MessageBoxContentCallServiceMethodFailedPrefix + ex.Message, Window.GetWindow(this));
			}
			finally
			{
				// Runs on every exit, including the early returns, so the buttons never stay
				// disabled.
				this.IsEnabled = true;
			}

			return false;
		}

		private async Task<bool> SendDetailedFeedback()
		{
			// call service and update Ui controls
			try
			{
				// check whether the service is available
				if (!this._aiClient!.IsFeedbackAvailable(MorphAiServiceFeedbackExampleName))
				{
					Dialogs.ShowError(MessageBoxTextFeedbackNotAvailable, Window.GetWindow(this));
					return false;
				}

				// disable the buttons while the service is called
				this.IsEnabled = false;

				// show input box for the error message
				var feedbackText = String.Empty;
				// Panel is already disabled while the dialog is open, so a second click cannot
				// start another request.
				var commandSuccessful = InputDialog.ShowDialog(ref feedbackText, InputBoxQuestion, 500, false, false, null, DefaultInputControlCueBanner, Window.GetWindow(this));
				// A cancelled dialog or blank text sends nothing and returns false; finally
				// re-enables the panel.
				if (!commandSuccessful || String.IsNullOrWhiteSpace(feedbackText))
				{
					return false;
				}

				// call the service
				await this._aiClient.SendFeedback(MorphAiServiceFeedbackExampleName, false, feedbackText);
				Dialogs.Show(MessageBoxContentNegativeFeedbackSuccessfull, Window.GetWindow(this));

				return true;
			}
			catch (Exception ex)
			{
				Dialogs.ShowError(MessageBoxContentCallServiceMethodFailedPrefix + ex.Message, Window.GetWindow(this));
			}
			finally
			{
				this.IsEnabled = true;
			}

			return false;
		}
	}
}
