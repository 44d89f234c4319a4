/*
 * Lets the user send positive or negative feedback on an AI result through two buttons. Each click
 * handler awaits a send routine that checks availability through the AI client, disables the panel
 * while sending, reports the outcome in a dialog and returns whether feedback went out. Only a
 * true result raises FeedbackSubmitted, so listeners hear nothing on cancel, unavailability or
 * failure. The client is held in one field that SetAiClient must fill before either button is
 * used, and both routines tag feedback with the name FileCommandCopyMoveFile.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Morph;
using Morph.Ai;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed partial class AiFeedbackPanel
    {
        /// <summary>
        /// Null until SetAiClient is called; both send routines read it through GetAiClient.
        /// </summary>
        private MorphAiServiceClient _aiServiceClient;
        public event EventHandler FeedbackSubmitted;
        protected void OnFeedbackSubmitted(EventArgs e)
        {
            FeedbackSubmitted?.Invoke(this, e);
        }

        public AiFeedbackPanel()
        {
            InitializeComponent();
        }

        public MorphAiServiceClient GetAiClient()
        {
            return _aiServiceClient;
        }

        public void SetAiClient(MorphAiServiceClient client)
        {
            _aiServiceClient = client;
        }

        /// <summary>
        /// Async void so it can serve as an event handler; the send routine catches its own
        /// exceptions, so a failed send ends in an error dialog rather than escaping here.
        /// </summary>
        private async void _sendPositiveFeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            if (await SendPositiveFeedback())
            {
                OnFeedbackSubmitted(EventArgs.Empty);
            }
        }

        private async void _sendNegativeFeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            if (await SendNegativeFeedback())
            {
                OnFeedbackSubmitted(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Positive feedback carries an empty comment. Returns true only after SendFeedback
        /// completes; an unavailable feature or any exception returns false.
        /// </summary>
        private async Task<bool> SendPositiveFeedback()
        {
            try
            {
                if (!GetAiClient().IsFeedbackAvailable(nameof(FileCommandCopyMoveFile)))
                {
                    MessageDialogs.ShowError("The Feedback option is not available at this time in this configuration.", Window.GetWindow(this));
                    return false;
                }
                IsEnabled = false;

                await GetAiClient().SendFeedback(nameof(FileCommandCopyMoveFile), true, string.Empty);
                MessageDialogs.ShowInformation("Feedback sent successfully. Thank you for your input!", Window.GetWindow(this));
                return true;
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError("Failed to send feedback: " + ex.Message, Window.GetWindow(this));
            }
            finally
            {
                // Runs on every exit, including the early return taken before the panel was
                // disabled, so the panel is always re-enabled.
                IsEnabled = true;
            }
            return false;
        }

        private async Task<bool> SendNegativeFeedback()
        {
            try
            {
                if (!GetAiClient().IsFeedbackAvailable(nameof(FileCommandCopyMoveFile)))
                {
                    MessageDialogs.ShowError("The Feedback option is not available at this time in this configuration.", Window.GetWindow(this));
                    return false;
                }
                IsEnabled = false;

                // The dialog fills comments through ref; a cancelled dialog or a blank or
                // whitespace-only answer sends nothing, shows no message and falls through to
                // return false.
                string comments = string.Empty;
                if (InputDialog.ShowDialog(
                        ref comments,
                        "Please provide your feedback comments:",
                        500,
                        false,
                        false,
                        null,
                        string.Empty,
                        Window.GetWindow(this))
                    && !string.IsNullOrWhiteSpace(comments))
                {
                    await GetAiClient().SendFeedback(nameof(FileCommandCopyMoveFile), false, comments);
                    MessageDialogs.ShowInformation("Feedback sent successfully. Thank you for your input!", Window.GetWindow(this));
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError("Failed to send feedback: " + ex.Message, Window.GetWindow(this));
            }
            finally
            {
                IsEnabled = true;
            }
            return false;
        }
	}
}
