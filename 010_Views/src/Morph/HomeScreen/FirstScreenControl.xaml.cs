/*
 * Runs a first-run wizard inside one user control. Each step has its own grid, and the private
 * State setter shows one grid and hides the rest; the button handlers move the wizard along by
 * assigning a new State. The setter also records the previous state, which the key-setup Back
 * button and the visibility of the subscribe screen's Back button depend on. From the welcome
 * choice the user can go through a trial key request, key entry, an optional sales contact form
 * and a mailing list subscription. Assigning CompletionScreen saves a completed flag, plays an
 * expanding animation and raises Completed only once the animation has finished.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.ReferenceBooks.Countries;
using Morph.CSContracts.Util;
using Morph.FSContracts.LicensingTypes;
using Morph.Ai;
using Morph.Licensing;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Views;

namespace Morph.HomeScreen
{
    /// <summary>
    /// Interaction logic for FirstScreenControl.xaml
    /// </summary>
    internal partial class FirstScreenControl : UserControl
    {
        #region Localization

        /// <summary>
        /// Shown after RequestSalesCallback returns without an exception; the failure text is shown
        /// with the exception message appended on a new line.
        /// </summary>
        public string MsgContactSuccess { get; } = Localizer.Localize("Your request has been successfully submitted.");

        public string MsgContactFailure { get; } = Localizer.Localize("Your request could not be submitted due to a client-side problem.");

        #endregion Localization

        #region Construction

        /// <summary>
        /// Constructor of the FistScreenControl class for the WPF framework.
        /// </summary>
        public FirstScreenControl()
        {
            // Must run first, because every named element used below (grid, txtContactPhone,
            // btnContactContinue and the step grids) is created by the XAML load.
            InitializeComponent();

            // Applied to the buttons under grid, with btnWelcomeContinue named as the one
            // exception.
            WpfHelpers.ReplaceTemplatesExcept<Button>(grid, "btnWelcomeContinue", Array.Empty<string>());
            txtContactPhone.SetPlaceholder("Phone number");
            // No contact option is selected yet, so ShouldContact is null and the contact Continue
            // button starts disabled until rsContact_SelectionChanged enables it.
            WpfUtil.EnableControls(ShouldContact.HasValue, btnContactContinue);
            // Goes through the setter so that every step grid except grdWelcome is hidden on load;
            // _prevState ends up as WelcomeScreen, the enum default.
            State = ScreenState.WelcomeScreen;
        }

        #endregion Construction

        #region Localization
        
        /// <summary>
        /// Static, unlike the contact messages above; it is shown after a trial key request
        /// succeeds.
        /// </summary>
        public static string MsgTrialKeyRequested { get; } = Localizer.Localize("Your request has been successfully sent.");

        public static string MsgTrialKeyRequestFailure { get; } = Localizer.Localize("Your request could not be submitted due to a client-side problem.");

        #endregion Localization

        #region Public Properties

        /// <summary>
        /// The state of the screen.
        /// </summary>
        private ScreenState State
        {
            get
            {
                return _state;
            }
            set
            {
                // The old value is kept before switching so btnSetupKeyBack_Click can return to it
                // and SubscribeScreen can decide whether its Back button makes sense.
                _prevState = _state;
                _state = value;
                // Each visible case shows exactly one of the six step grids and hides the other
                // five. CompletionScreen changes no grid, because Complete hides the whole content
                // border instead.
                switch (_state)
                {
                    case ScreenState.WelcomeScreen:
                        WpfUtil.SetVisibility(true, grdWelcome);
                        WpfUtil.SetVisibility(false, grdTrial, grdTrialKeyRequest, grdSetupKey, grdSubscribe, grdContact);
                        break;

                    case ScreenState.TrialScreen:
                        WpfUtil.SetVisibility(true, grdTrial);
                        WpfUtil.SetVisibility(false, grdWelcome, grdTrialKeyRequest, grdSetupKey, grdSubscribe, grdContact);
                        break;

                    case ScreenState.TrialKeyRequestScreen:
                        WpfUtil.SetVisibility(true, grdTrialKeyRequest);
                        WpfUtil.SetVisibility(false, grdWelcome, grdTrial, grdSetupKey, grdSubscribe, grdContact);
                        break;

                    case ScreenState.SetupKeyScreen:
                        WpfUtil.SetVisibility(true, grdSetupKey);
                        WpfUtil.SetVisibility(false, grdWelcome, grdTrial, grdTrialKeyRequest, grdSubscribe, grdContact);
                        break;

                    case ScreenState.ContactScreen:
                        WpfUtil.SetVisibility(true, grdContact);
                        WpfUtil.SetVisibility(false, grdWelcome, grdTrial, grdTrialKeyRequest, grdSetupKey, grdSubscribe);
                        break;

                    case ScreenState.SubscribeScreen:
                        // Back leads only to the welcome screen, so it is shown only when
                        // Subscribe was reached from there; after key setup or the contact form it
                        // stays hidden.
                        WpfUtil.SetVisibility(_prevState == ScreenState.WelcomeScreen, btnSubscribeBack);
                        WpfUtil.SetVisibility(true, grdSubscribe);
                        WpfUtil.SetVisibility(false, grdWelcome, grdTrial, grdTrialKeyRequest, grdSetupKey, grdContact);
                        break;

                    case ScreenState.CompletionScreen:
                        // Persisted before the animation starts, so the wizard is recorded as done
                        // even if the window closes before Completed fires.
                        Global.Configuration.FirstScreenCompleted = true;
                        Global.SaveConfiguration();
                        Complete();
                        break;
                }
            }
        }

        #endregion Public Properties

        #region Event Handlers

        /// <summary>
        /// Ends the wizard at once without any request being sent.
        /// </summary>
        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            State = ScreenState.CompletionScreen;
        }

        /// <summary>
        /// Closes the transition and raises the event so that the enclosing window may do it's job.
        /// </summary>
        private void Complete()
        {
            // The content is hidden immediately and stays hidden; only the three surrounding
            // borders animate, and nothing in this control restores the content afterward.
            bdrContent.Visibility = Visibility.Hidden;

            // The storyboard and all three animations share this 500 ms duration, so they finish
            // together.
            Duration duration = TimeSpan.FromMilliseconds(500);

            // This is to create an effect of expanding content of the screen in anticipation of the
            //  window expanding in one fluid motion.
            EasingFunctionBase easingFunction = new QuarticEase() { EasingMode = EasingMode.EaseOut };

            // Over the 500 ms the left border widens from 80 to 350, the right from 80 to 240 and
            // the top grows from 1 to 28 in height. Because the easing is quartic ease-out, most
            // of that change happens early.
            DoubleAnimation widthAnimationLeft =
                new DoubleAnimation() { From = 80, To = 350, EasingFunction = easingFunction, Duration = duration };

            DoubleAnimation widthAnimationRight =
                new DoubleAnimation() { From = 80, To = 240, EasingFunction = easingFunction, Duration = duration };

            DoubleAnimation heightAnimationTop =
                new DoubleAnimation() { From = 1, To = 28, EasingFunction = easingFunction, Duration = duration };

            Storyboard.SetTargetProperty(widthAnimationLeft, new PropertyPath(WidthProperty));
            Storyboard.SetTarget(widthAnimationLeft, bdrLeft);

            Storyboard.SetTargetProperty(widthAnimationRight, new PropertyPath(WidthProperty));
            Storyboard.SetTarget(widthAnimationRight, bdrRight);

            Storyboard.SetTargetProperty(heightAnimationTop, new PropertyPath(HeightProperty));
            Storyboard.SetTarget(heightAnimationTop, bdrTop);

            var storyboard = new Storyboard() { Duration = duration };
            storyboard.Children.Add(widthAnimationLeft);
            storyboard.Children.Add(widthAnimationRight);
            storyboard.Children.Add(heightAnimationTop);

            // Completed is raised only when the storyboard ends, so the host reacts after the
            // animation rather than when CompletionScreen is assigned.
            storyboard.Completed += (s, e) => OnCompleted();

            // SnapshotAndReplace replaces any animation already running on these properties, and
            // the final true makes the storyboard controllable.
            this.BeginStoryboard(storyboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// This event fires when the user wants the application to continue execution.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWelcomeContinue_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 leads to the trial screen, indexes 1 and 3 both lead to the subscribe
            // screen, and index 2 leads to key setup. Any other index, including -1 when nothing
            // is selected, leaves the state unchanged.
            switch (rsWelcome.SelectedIndex)
            {
                case 0:
                    State = ScreenState.TrialScreen;
                    break;

                case 1:
                case 3:
                    State = ScreenState.SubscribeScreen;
                    break;

                case 2:
                    State = ScreenState.SetupKeyScreen;
                    break;
            }
        }

        private void btnTrialBack_Click(object sender, RoutedEventArgs e)
        {
            State = ScreenState.WelcomeScreen;
        }

        private void btnTrialContinue_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 asks for a trial key and index 1 skips to entering a key the user already
            // has; any other value does nothing.
            switch (rsTrial.SelectedIndex)
            {
                case 0:
                    State = ScreenState.TrialKeyRequestScreen;
                    break;

                case 1:
                    State = ScreenState.SetupKeyScreen;
                    break;
            }
        }

        private void txtTrialEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetAvailabilityOfTrialKeyRequestControls();
        }

        private void txtFirstName_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetAvailabilityOfTrialKeyRequestControls();
        }

        private void txtLastName_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetAvailabilityOfTrialKeyRequestControls();
        }

        private void SetAvailabilityOfTrialKeyRequestControls()
        {
            // The three getters trim their text, so a field holding only spaces counts as empty
            // and keeps Submit disabled.
            btnTrialKeyRequestSubmit.IsEnabled =
                !string.IsNullOrEmpty(TrialEmail) &&
                !string.IsNullOrEmpty(FirstName) &&
                !string.IsNullOrEmpty(LastName);
        }

        private void btnTrialKeyRequestSubmit_Click(object sender, RoutedEventArgs e)
        {
            SubmitTrialKeyRequest();
        }

        private void btnTrialKeyRequestBack_Click(object sender, RoutedEventArgs e)
        {
            State = ScreenState.TrialScreen;
        }

        /// <summary>
        /// Declared async void, so exceptions from the awaited call are handled here and never
        /// reach a caller. An invalid email shows its message through lblTrialEmailMessage and
        /// sends nothing.
        /// </summary>
        private async void SubmitTrialKeyRequest()
        {
            if (!SubscribeDialog.ValidateEmail(TrialEmail, lblTrialEmailMessage))
                return;

            try
            {
                // Disabling the button first stops a second request while the first is pending;
                // the finally block re-enables it on both success and failure.
                btnTrialKeyRequestSubmit.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                await MorphServicesHelper.RequestTrialKey(TrialEmail, FirstName, LastName);

                // The cursor is reset before the message box appears so the dialog is not shown
                // under the wait cursor.
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowInformation(MsgTrialKeyRequested, this);

                // Prefills the subscribe screen with the address just used, so the user need not
                // type it again.
                SubscriptionEmail = TrialEmail;
                // Read by btnSetupKeyDone_Click to send the user to the contact screen instead of
                // straight to subscribing.
                IsTrialKeyRequested = true;

                // Because the setter records TrialKeyRequestScreen as the previous state, Back on
                // key setup returns to the request form.
                State = ScreenState.SetupKeyScreen;
            }
            catch (Exception exc)
            {
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowError(MsgTrialKeyRequestFailure + Environment.NewLine + exc.Message, this);
            }
            finally
            {
                // Runs after the success path's state change as well, so the button is enabled
                // again whenever the user comes back to this screen.
                btnTrialKeyRequestSubmit.IsEnabled = true;
            }
        }

        /// <summary>
        /// The email address to be submitted for a trial file request.
        /// </summary>
        private string TrialEmail
        {
            get
            {
                // The getter trims but the setter stores the value as given; every reader here
                // goes through the trimmed getter.
                return txtTrialEmail.Text.Trim();
            }

            set
            {
                txtTrialEmail.Text = value;
            }
        }

        /// <summary>
        /// The first name to be submitted for a trial file request.
        /// </summary>
        private string FirstName
        {
            get
            {
                return txtFirstName.Text.Trim();
            }
            set
            {
                txtFirstName.Text = value;
            }
        }

        /// <summary>
        /// The last name to be submitted for a trial file request.
        /// </summary>
        private string LastName
        {
            get
            {
                return txtLastName.Text.Trim();
            }
            set
            {
                txtLastName.Text = value;
            }
        }

        /// <summary>
        /// Flag indicating if a trial key has been requested.
        /// </summary>
        private bool IsTrialKeyRequested { get; set; }

        private void ctlKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trimmed text must be non-empty. Because this handler runs on every edit, it also
            // re-enables Done after a failed attempt disabled it.
            btnSetupKeyDone.IsEnabled = !string.IsNullOrEmpty(ctlKey.GetTrimmedText());

            // Clear the message as soon as the user types so that when they click done, we know to validate it to be sure it's correct.
            lblKeyMessage.Text = String.Empty;
            // Together with the line above, this clears any previous license error as soon as the
            // key text is edited.
            WpfUtil.SetVisibility(false, lblKeyMessage);
        }

        private void btnSetupKeyBack_Click(object sender, RoutedEventArgs e)
        {
            // Returns to whichever screen led here. Coming from Welcome it goes back to Welcome,
            // from Trial to Trial, and after a trial request to the request form. Because the
            // setter overwrites _prevState, pressing Back twice in a row toggles between the two
            // screens.
            State = _prevState;
        }

        private async void btnSetupKeyDone_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed key text is turned into a key file path, and the license is switched
            // before LicenseInfo is checked on the next line.
            await Morph.Licensing.LicenseManager.ChangeCurrentLicenseAsync(LicenseConfiguration.NewKeyFilePath(ctlKey.GetTrimmedText()));

            // On error the message is shown and Done stays disabled until the key text changes,
            // which stops the same failing key from being resubmitted without an edit.
            if (Morph.Licensing.LicenseManager.LicenseInfo.IsError())
            {
                lblKeyMessage.Text = Morph.Licensing.LicenseManager.LicenseInfo.GetErrorMessage();
                WpfUtil.SetVisibility(true, lblKeyMessage);
                btnSetupKeyDone.IsEnabled = false;
            }
            else
            {
                // The raw trimmed key text is saved, not the path built from it; the configuration
                // is saved and the license display refreshed only after a successful switch.
                Global.Configuration.LicenseKeyFilePath = ctlKey.GetTrimmedText();
                Global.SaveConfiguration();
                Global.WorkflowAppControl.RefreshLicenseInfo();

                lblKeyMessage.Text = string.Empty;
                WpfUtil.SetVisibility(false, lblKeyMessage);

                if (IsTrialKeyRequested)
                {
                    // Prefills the contact form with the email used for the trial request.
                    ContactEmail = TrialEmail;
                }

                // A user who asked for a trial is offered the sales contact form; everyone else
                // goes straight to subscribing.
                State = IsTrialKeyRequested ? ScreenState.ContactScreen : ScreenState.SubscribeScreen;
            }
        }

        private void rsContact_SelectionChanged(object sender, StringEventArgs e)
        {
            // The name, country, methods, message and privacy elements appear only when the user
            // chose to be contacted; a null or false choice hides them all.
            WpfUtil.SetVisibility(
                ShouldContact.GetValueOrDefault(),
                grdContactNameCountry,
                grdContactMethods,
                tbContactMessage,
                txtContactMessage,
                tbContactPrivacy
            );

            // A validation error left from an earlier attempt reappears when the user switches
            // back to wanting contact, as long as its text has not been cleared.
            WpfUtil.SetVisibility(ShouldContact.GetValueOrDefault() && !string.IsNullOrEmpty(lblContactError.Text), lblContactError);
            // Continue becomes usable once either answer is selected; ShouldContact has a value
            // only for indexes 0 and 1.
            WpfUtil.EnableControls(ShouldContact.HasValue, btnContactContinue);
        }

        private void chkContactEmail_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // The email box follows its checkbox, so an unchecked method hides its input field.
            WpfUtil.SetVisibility(ContactByEmail, txtContactEmail);
        }

        private void chkContactPhone_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            WpfUtil.SetVisibility(ContactByPhone, txtContactPhone);
        }

        private void btnContactContinue_Click(object sender, RoutedEventArgs e)
        {
            // A yes answer submits the form, which moves on only if the request succeeds; a no
            // answer skips directly to subscribing.
            if (ShouldContact.GetValueOrDefault())
            {
                SubmitContactInformation();
            }
            else
            {
                State = ScreenState.SubscribeScreen;
            }
        }

        private void btnContactCountry_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get the list of countries.
                IEnumerable<string> countries = CountriesList.GetNames();

                // Stays null when no country is typed or no list entry matches, and is then passed
                // to the picker as the current value.
                object value = null;

                // If a country has been entered, then find it in the list of countries.
                if (!string.IsNullOrEmpty(ContactCountry))
                {
                    // The typed text is compared case-insensitively; if it matches, the picker
                    // receives the list's own spelling.
                    value = countries.SingleOrDefault((obj) => { return StringUtil.AreStringsEqualCaseInsensitive(obj, ContactCountry); });
                }

                // Show the country prompt.
                bool isSelected = ItemPickerDialog.ShowPicker(countries, ref value, null, Localizer.Localize("Select Country"), Window.GetWindow(this));

                // If a country was selected...
                if (isSelected)
                {
                    // Set the text of the country.
                    this.ContactCountry = value as string;
                }
            }
            catch (Exception exc)
            {
                // Any exception while loading or picking is reported with this message instead of
                // escaping the click handler.
                Global.HandleException(exc, Localizer.Localize("There was a problem selecting a country."), null);
            }
        }

        /// <summary>
        /// Flag on whether to contact the user or not.
        /// </summary>
        private bool? ShouldContact
        {
            get
            {
                // Index 0 means no contact, index 1 means contact, and any other index, including
                // -1 for no selection, means no answer yet.
                switch (rsContact.SelectedIndex)
                {
                    case 0:
                        return false;

                    case 1:
                        return true;

                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The name to include in the contact information.
        /// </summary>
        private string ContactName
        {
            get
            {
                return txtContactName.Text.Trim();
            }
        }

        private string ContactCountry
        {
            get
            {
                return txtContactCountry.Text.Trim();
            }
            set
            {
                txtContactCountry.Text = value;
            }
        }

        /// <summary>
        /// Flag indicating if the user should be contacted via email.
        /// </summary>
        private bool ContactByEmail
        {
            get
            {
                // Read directly from IsChecked, so this assumes the checkbox is never left in its
                // null state.
                return chkContactEmail.IsChecked.Value;
            }
        }

        /// <summary>
        /// The email address to include in the contact information.
        /// </summary>
        private string ContactEmail
        {
            get
            {
                return txtContactEmail.Text.Trim();
            }
            set
            {
                txtContactEmail.Text = value;
            }
        }

        /// <summary>
        /// Flag indicating if the user should be contacted via phone.
        /// </summary>
        private bool ContactByPhone
        {
            get
            {
                return chkContactPhone.IsChecked.Value;
            }
        }

        /// <summary>
        /// The phone number to include in the contact information.
        /// </summary>
        private string ContactPhone
        {
            get
            {
                return txtContactPhone.Text.Trim();
            }
        }

        /// <summary>
        /// The message to include in the contact information.
        /// </summary>
        private string ContactMessage
        {
            get
            {
                return txtContactMessage.Text.Trim();
            }
        }

        /// <summary>
        /// Submits the contact information.
        /// </summary>
        private async void SubmitContactInformation()
        {
            // Validate the information.
            if (string.IsNullOrEmpty(ContactName))
            {
                // The checks run in a fixed order: name, country, at least one method, then the
                // address or number for each chosen method. The first failure shows its message
                // and stops, so only one error is shown at a time.
                ContactInfoFailure(Localizer.Localize("Please enter your name"));
                return;
            }
    
            if (string.IsNullOrEmpty(ContactCountry))
            {
                ContactInfoFailure(Localizer.Localize("Please enter the country that is your primary residence"));
                return;
            }
    
            if (!ContactByPhone && !ContactByEmail)
            {
                ContactInfoFailure(Localizer.Localize("Please specify how to best contact you"));
                return;
            }

            if (ContactByEmail && String.IsNullOrEmpty(ContactEmail))
            {
                ContactInfoFailure(Localizer.Localize("Please enter your email address"));
                return;
            }

            if (ContactByPhone && String.IsNullOrEmpty(ContactPhone))
            {
                ContactInfoFailure(Localizer.Localize("Please enter your phone number"));
                return;
            }

            // The email is checked by SubscribeDialog.ValidateEmail, which reports through
            // lblContactError.
            if (!SubscribeDialog.ValidateEmail(ContactEmail, lblContactError))
                return;

            try
            {
                // Continue is disabled for the duration of the request and re-enabled in finally,
                // whatever the outcome.
                btnContactContinue.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // An unchecked method is sent as an empty string, so a value left in a hidden
                // field is not submitted.
                await MorphServicesHelper.RequestSalesCallback(
                    ContactName,
                    ContactCountry,
                    ContactByEmail ? ContactEmail : String.Empty,
                    ContactByPhone ? ContactPhone : String.Empty,
                    ContactMessage
                );

                Mouse.OverrideCursor = null;
                MessageDialogs.ShowInformation(MsgContactSuccess, this);
                // Reached only on success; after a failure the user stays on the contact form to
                // retry.
                State = ScreenState.SubscribeScreen;
            }
            catch (Exception exc)
            {
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowError(MsgContactFailure + Environment.NewLine + exc.Message, this);
            }
            finally
            {
                btnContactContinue.IsEnabled = true;
            }
        }

        private void ContactInfoFailure(string message)
        {
            lblContactError.Text = message;
            WpfUtil.SetVisibility(true, lblContactError);
            // Scrolls the error into view so it can be seen even when the form is scrolled away
            // from it.
            lblContactError.BringIntoView();
        }
    
        private void txtSubscriptionEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Tests the trimmed address, so whitespace alone keeps Continue disabled.
            btnSubscribeContinue.IsEnabled = !string.IsNullOrEmpty(SubscriptionEmail);
        }

        private void txtSubscriptionEmail_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits just as the Continue button does, even while that button is disabled.
            if (e.Key == Key.Enter)
            {
                SubmitSubscriptionEmail();
            }
        }

        private void btnSubscribeBack_Click(object sender, RoutedEventArgs e)
        {
            State = ScreenState.WelcomeScreen;
        }

        private void btnSubscribeSkip_Click(object sender, RoutedEventArgs e)
        {
            State = ScreenState.CompletionScreen;
        }

        private void btnSubscribeContinue_Click(object sender, RoutedEventArgs e)
        {
            SubmitSubscriptionEmail();
        }

        private async void SubmitSubscriptionEmail()
        {
            // An invalid address shows its message through lblSubscriptionEmailMessage and sends
            // nothing.
            if (!SubscribeDialog.ValidateEmail(SubscriptionEmail, lblSubscriptionEmailMessage))
                return;

            try
            {
                btnSubscribeContinue.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                await MorphServicesHelper.SubscribeMaillist(SubscriptionEmail);

                Mouse.OverrideCursor = null;
                MessageDialogs.ShowInformation(SubscribeDialog.MsgSubscriptionSucceeded, this);
                // Only a successful subscription completes the wizard from here; on failure the
                // screen stays open so the user can retry or skip.
                State = ScreenState.CompletionScreen;
            }
            catch (Exception exc)
            {
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowError(SubscribeDialog.MsgSubscriptionFailure + Environment.NewLine + exc.Message, this);
            }
            finally
            {
                btnSubscribeContinue.IsEnabled = true;
            }
        }

        /// <summary>
        /// The email address for the subscription.
        /// </summary>
        private string SubscriptionEmail
        {
            get
            {
                return txtSubscriptionEmail.Text.Trim();
            }

            set
            {
                txtSubscriptionEmail.Text = value;
            }
        }

        #endregion Event Handlers

        #region Events

        /// <summary>
        /// Event that fires when the home screen has completed.
        /// </summary>
        public event EventHandler Completed;
        
        protected virtual void OnCompleted()
        {
            // The null-conditional call makes completion a no-op when no handler is attached.
            Completed?.Invoke(this, EventArgs.Empty);
        }

        #endregion Events

        #region Members

        /// <summary>
        /// This is used to track the state of the screen.
        /// </summary>
        private ScreenState _state, _prevState;

        /// <summary>
        /// The screens that can be shown.
        /// </summary>
        private enum ScreenState
        {
            /// <summary>
            /// Each value except CompletionScreen has its own grid; CompletionScreen triggers
            /// saving and the closing animation instead of showing a step.
            /// </summary>
            WelcomeScreen,
            TrialScreen,
            TrialKeyRequestScreen,
            SetupKeyScreen,
            ContactScreen,
            SubscribeScreen,
            CompletionScreen
        }

        #endregion Members
    }
}
