/*
 * Runs a step-by-step license activation wizard inside a WPF user control. The current Screens
 * value decides which one of six panels is visible, and button handlers move between steps through
 * ShowScreen, which also records the step just left so that back navigation and the retry button
 * can depend on it. Several steps send the trimmed text box input to LicenseClient (upload a key,
 * create a trial account, stage a license) or apply a key file through Environment2. Each of these
 * network steps disables its button and shows a wait cursor until the call ends. A successful
 * upload sets a redirect flag that later changes where a successful key-file import leads, and the
 * Exit step saves settings and plays a closing animation whose completion raises Finished.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Morph.CSContracts;
using Morph.CSContracts.ReferenceBooks.Countries;
using Morph.CSContracts.Util;
using Morph.FSContracts.LicensingTypes;

namespace App.Views
{
    internal sealed partial class LicenseActivationPage : UserControl
    {
        /// <summary>
        /// Wizard steps. Every value except Exit maps in ShowScreen to exactly one visible panel,
        /// and Exit ends the wizard.
        /// </summary>
        private enum Screens
        {
            Start = 0,
            Continue = 1,
            New = 2,
            Login = 3,
            RequestForLicenseKey = 4,
            ForgotLicenseKey = 5,
            Exit = 6
        }
        #region Private declarations
        /// <summary>
        /// Current step, read back through GetScreen; it starts at Start before the constructor
        /// calls ShowScreen.
        /// </summary>
        private Screens _screen = Screens.Start;
        /// <summary>
        /// The step shown before the current one, overwritten on every ShowScreen call, including
        /// when going back.
        /// </summary>
        private Screens _prevScreen;
        /// <summary>
        /// Set to true only after a successful upload; ImportKeyButton_Click reads it to pick
        /// between RequestForLicenseKey and ForgotLicenseKey.
        /// </summary>
        private bool _isFirstScreenRenewLicenseRedirect;
        #endregion

        /// <summary>
        /// Raised only from ShowMainWindow_Completed, so subscribers hear of it after the closing
        /// animation, not when Exit is chosen.
        /// </summary>
        public event EventHandler Finished;

        #region Constructor
        public LicenseActivationPage()
        {
            InitializeComponent();
            // Configures the Button controls under RootGrid through ControlFinder, using a string
            // taken from StringResources.
            ControlFinder.Configure<Button>(RootGrid, StringResources.Get(1620328174), Array.Empty<string>());
            PersonalNameInput.SetPlaceholder("Fill in the value exactly as it is provided to you by NORLELIO:");
            // Submit starts enabled only if AccountTypeCombo already has index 0 or 1, the same
            // rule LoginType_CheckedChanged applies later.
            WpfUtil.EnableControls(GetRequestLicenseShowAs().HasValue, SubmitButton);
            // Sets the initial panel visibility; _prevScreen also becomes Start here.
            ShowScreen(Screens.Start);
        }
        #endregion

        #region Private operations
        /// <summary>
        /// Skips activation entirely and goes to Exit, which still marks the first screen as
        /// completed.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(Screens.Exit);
        }

        private Screens GetScreen()
        {
            return _screen;
        }

        /// <summary>
        /// Stores the outgoing screen before switching, so ForgotLicenseKey can tell whether it was
        /// reached straight from Start and ConfirmBack can return to the step it came from.
        /// </summary>
        private void ShowScreen(Screens valScreen)
        {
            _prevScreen = _screen;
            _screen = valScreen;

            switch (_screen)
            {
                case Screens.Start:
                    WpfUtil.SetVisibility(true, ModeSelectPanel);
                    WpfUtil.SetVisibility(false, FileOptionPanel, KeyEntryPanel, ConfirmPanel, SerialPanel, SerialEntryPanel);
                    break;
                case Screens.Continue:
                    WpfUtil.SetVisibility(true, FileOptionPanel);
                    WpfUtil.SetVisibility(false, ModeSelectPanel, KeyEntryPanel, ConfirmPanel, SerialPanel, SerialEntryPanel);
                    break;
                case Screens.New:
                    WpfUtil.SetVisibility(true, KeyEntryPanel);
                    WpfUtil.SetVisibility(false, ModeSelectPanel, FileOptionPanel, ConfirmPanel, SerialPanel, SerialEntryPanel);
                    break;
                case Screens.Login:
                    WpfUtil.SetVisibility(true, ConfirmPanel);
                    WpfUtil.SetVisibility(false, ModeSelectPanel, FileOptionPanel, KeyEntryPanel, SerialPanel, SerialEntryPanel);
                    break;
                case Screens.RequestForLicenseKey:
                    WpfUtil.SetVisibility(true, SerialPanel);
                    WpfUtil.SetVisibility(false, ModeSelectPanel, FileOptionPanel, KeyEntryPanel, ConfirmPanel, SerialEntryPanel);
                    break;
                case Screens.ForgotLicenseKey:
                    // The retry button shows only when this screen comes right after Start, that
                    // is from ModeCombo index 1 or 3. Arriving after an import or an access
                    // request hides it.
                    WpfUtil.SetVisibility(_prevScreen == Screens.Start, RetryButton);
                    WpfUtil.SetVisibility(true, SerialEntryPanel);
                    WpfUtil.SetVisibility(false, ModeSelectPanel, FileOptionPanel, KeyEntryPanel, ConfirmPanel, SerialPanel);
                    break;
                // FirstScreenCompleted is saved before the animation starts. The panels are not
                // hidden here, so the current one stays visible while the borders animate.
                case Screens.Exit:
                    AppContext2.Get().FirstScreenCompleted = true;
                    AppContext2.SaveSettings();
                    ClosesSplashAndShowsMainWindow();
                    break;
            }
        }
        /// <summary>
        /// Builds one 500 ms storyboard of three eased animations on named borders and starts it on
        /// this control. Its Completed handler is the only path to the Finished event.
        /// </summary>
        private void ClosesSplashAndShowsMainWindow()
        {
            // Hidden rather than Collapsed, so RevealBorder keeps its layout space while the other
            // borders grow.
            RevealBorder.Visibility = Visibility.Hidden;

            var showMainWindow = new Storyboard();

            var duration = new Duration(TimeSpan.FromMilliseconds(500));

            // Quartic ease-out, so each animation moves fast at first and slows sharply toward its
            // target value.
            var easingFunction = new QuarticEase { EasingMode = EasingMode.EaseOut };

            var animationWindowToGuiArea = new DoubleAnimation
            {
                From = 80,
                To = 350,
                EasingFunction = easingFunction,
                Duration = duration
            };

            var animationLeftColumnToWindowWidth = new DoubleAnimation
            {
                From = 80,
                To = 240,
                EasingFunction = easingFunction,
                Duration = duration
            };
            
            var animationHeightToWindowHeight = new DoubleAnimation
            {
                From = 1,
                To = 28,
                EasingFunction = easingFunction,
                Duration = duration
            };

            Storyboard.SetTargetProperty(animationWindowToGuiArea, new PropertyPath(WidthProperty));
            Storyboard.SetTarget(animationWindowToGuiArea, ExpandingBorder);
            Storyboard.SetTargetProperty(animationLeftColumnToWindowWidth, new PropertyPath(WidthProperty));
            Storyboard.SetTarget(animationLeftColumnToWindowWidth, SecondaryBorder);
            Storyboard.SetTargetProperty(animationHeightToWindowHeight, new PropertyPath(HeightProperty));
            Storyboard.SetTarget(animationHeightToWindowHeight, ThirdBorder);

            // The storyboard duration matches its children's, so Completed fires when all three
            // animations reach their final values.
            showMainWindow.Duration = duration;
            showMainWindow.Children.Add(animationWindowToGuiArea);
            showMainWindow.Children.Add(animationLeftColumnToWindowWidth);
            showMainWindow.Children.Add(animationHeightToWindowHeight);

            // Completed leads to ShowMainWindow_Completed, then OnFinished, which raises Finished.
            showMainWindow.Completed += ShowMainWindow_Completed;

            // SnapshotAndReplace replaces any animation already running on these properties, and
            // the true argument makes the storyboard controllable.
            BeginStoryboard(showMainWindow, HandoffBehavior.SnapshotAndReplace, true);
        }
        
        private void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            // ModeCombo index 0 leads to Continue, 1 and 3 to ForgotLicenseKey, and 2 to Login.
            // Any other index, including -1 for no selection, leaves the screen as it is.
            switch (ModeCombo.SelectedIndex)
            {
                case 0:
                    ShowScreen(Screens.Continue);
                    break;
                case 1:
                case 3:
                    ShowScreen(Screens.ForgotLicenseKey);
                    break;
                case 2:
                    ShowScreen(Screens.Login);
                    break;
            }
        }

        public bool IsExistingKeyChecked()
        {
            // Reads IsChecked.Value, which needs a non-null checked state on the toggle.
            return ExistingKeyToggle.IsChecked.Value;
        }
        #endregion
        
        private void BtnContinueBack_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(Screens.Start);
        }

        private void BtnContinueLaterNew_Click(object sender, RoutedEventArgs e)
        {
            // FileOptionCombo index 0 opens key entry (New) and index 1 opens Login; other indices
            // do nothing.
            switch (FileOptionCombo.SelectedIndex)
            {
                case 0:
                    ShowScreen(Screens.New);
                    break;
                case 1:
                    ShowScreen(Screens.Login);
                    break;
            }
        }

        private void NewLicenseKeyFilePathInput_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Validate is enabled only while the trimmed key text is non-empty; for example "   "
            // leaves it disabled.
            ValidateKeyButton.IsEnabled = !string.IsNullOrEmpty(GetKeyText());
        }

        private void AssignLicenseToNewClient_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                UploadAndAssignLicense();
            }
        }

        private void AssignLicenseToNewClient_ButtonClick(object sender, RoutedEventArgs e)
        {
            UploadAndAssignLicense();
        }

        private void KeyEntryBack_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(Screens.Continue);
        }
        
        /// <summary>
        /// The key text must first pass ValidateEmail against KeyEmailError. As an async void
        /// method, it catches every exception itself. The cursor is reset on both the success and
        /// the failure path before a dialog appears, and finally re-enables the button either way.
        /// </summary>
        private async void UploadAndAssignLicense()
        {
            if (ValidateEmail(GetKeyText(), KeyEmailError))
            {
                try
                {
                    ValidateKeyButton.IsEnabled = false;

                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    await LicenseClient.UploadLicenseFile(GetKeyText());

                    Mouse.OverrideCursor = null;

                    MessageDialogs.Info("The new license is successfully uploaded to the license server");

                    // Prefills the serial box with the same text and sets the redirect flag before
                    // going to Login, so the later staging step and any import see this upload.
                    SetSerialText(GetKeyText());
                    SetFirstScreenRenewLicenseRedirect(true);
                    
                    ShowScreen(Screens.Login);
                }
                catch (Exception exception)
                {
                    Mouse.OverrideCursor = null;

                    MessageDialogs.Error("Error uploading the license file to the license server. " + exception.Message);
                }
                finally
                {
                    ValidateKeyButton.IsEnabled = true;
                }
            }
        }

        private string GetKeyText()
        {
            return KeyTextBox.Text.Trim();
        }

        private void SetKeyText(string valKey)
        {
            KeyTextBox.Text = valKey;
        }

        private bool IsFirstScreenRenewLicenseRedirect()
        {
            return _isFirstScreenRenewLicenseRedirect;
        }

        private void SetFirstScreenRenewLicenseRedirect(bool val)
        {
            _isFirstScreenRenewLicenseRedirect = val;
        }

        private void LicenseKeyFilePathInput_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Import is enabled only while the picker holds a path. Any edit also clears the
            // previous import error, which re-enables import after a failed attempt.
            ImportKeyButton.IsEnabled = !string.IsNullOrEmpty(KeyFilePicker.GetPath());
            KeyFileError.Text = string.Empty;
            WpfUtil.SetVisibility(false, KeyFileError);
        }

        private void ConfirmBack_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the step before Login: Start (ModeCombo 2), Continue (FileOptionCombo 1),
            // or New (after an upload).
            ShowScreen(_prevScreen);
        }

        /// <summary>
        /// Applies the chosen key file through Environment2, then reads the resulting license
        /// state. An invalid state shows its error and disables import until the path changes. A
        /// valid state saves the path and refreshes the host's license info.
        /// </summary>
        private async void ImportKeyButton_Click(object sender, RoutedEventArgs e)
        {
            await Environment2.ApplyLicenseConfiguration(
                LicenseConfiguration.NewKeyFilePath(KeyFilePicker.GetPath()),
                CancellationToken.None);

            if (Environment2.GetLicenseState().IsInvalid())
            {
                KeyFileError.Text = Environment2.GetLicenseState().GetErrorMessage();
                WpfUtil.SetVisibility(true, KeyFileError);
                ImportKeyButton.IsEnabled = false;
            }
            else
            {
                AppContext2.Get().LicenseKeyFilePath = KeyFilePicker.GetPath();
                AppContext2.SaveSettings();
                AppContext2.GetHost().RefreshLicenseInfo();
                KeyFileError.Text = string.Empty;
                WpfUtil.SetVisibility(false, KeyFileError);

                // After a redirect from upload, the key text is copied into CompanyNameInput
                // through SetRequestLicenseEmail before the RequestForLicenseKey screen opens.
                if (IsFirstScreenRenewLicenseRedirect())
                {
                    SetRequestLicenseEmail(GetKeyText());
                }

                ShowScreen(IsFirstScreenRenewLicenseRedirect() ? Screens.RequestForLicenseKey : Screens.ForgotLicenseKey);
            }
        }

        /// <summary>
        /// Validates an email and sets the appropriate visibilty and content of an email validation label.
        /// </summary>
        /// <param name="valEmail">Email to valdiate and set.</param>
        /// <param name="valEmailTextBoxLabel">The email validation label to set.</param>
        /// <returns>Value indicating if the email is valid or not.</returns>
        public static bool ValidateEmail(string valEmail, InfoLabel valEmailTextBoxLabel)
        {
            var isValid = false;

            // valEmail must not be null, because Trim is called on it.
            valEmail = valEmail.Trim();

            // Whitespace-only input leaves isValid false without changing the label text, so the
            // label becomes visible with whatever text it already had.
            if (!string.IsNullOrEmpty(valEmail))
            {
                isValid = HelperUtil.IsValidEmail(valEmail);

                if (!isValid)
                {
                    valEmailTextBoxLabel.Text = "Invalid email format.";
                }
                else
                {
                    valEmailTextBoxLabel.Text = String.Empty;
                }
            }

            // The label is shown for any invalid result and hidden only on success. It is then
            // scrolled into view so the user sees the problem.
            WpfUtil.SetVisibility(!isValid, valEmailTextBoxLabel);

            if (!isValid)
            {
                valEmailTextBoxLabel.BringIntoView();
            }

            return isValid;
        }
        
        private void LoginType_CheckedChanged(object sender, StringEventArgs e)
        {
            // Detail panels and contact email show only for account type index 1. EmailError
            // additionally needs existing text, so an empty error label stays hidden.
            WpfUtil.SetVisibility(
                GetRequestLicenseShowAs() == true,
                CompanyDetailsPanel, PersonalDetailsPanel, EmailLabel, ContactEmailBox, ContactEmailLabel);
            WpfUtil.SetVisibility(
                GetRequestLicenseShowAs() == true && !string.IsNullOrEmpty(EmailError.Text),
                EmailError);
            WpfUtil.EnableControls(GetRequestLicenseShowAs().HasValue, SubmitButton);
        }

        private void RdoCompanies_CheckedChanged(object sender, RoutedEventArgs e)
        {
            WpfUtil.SetVisibility(GetCompanyIsChecked(), CompanyNameInput);
        }

        private void RdoCountries_CheckedChanged(object sender, RoutedEventArgs e)
        {
            WpfUtil.SetVisibility(GetCountryIsChecked(), PersonalNameInput);
        }

        /// <summary>
        /// Preselects the country whose name matches the box case-insensitively. SingleOrDefault
        /// throws if more than one name matches, and that, like any other failure, is reported
        /// through AppContext2.Critical.
        /// </summary>
        private void BtnCountryListSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var countries = CountriesList.GetNames();

                object country = null;

                if (!string.IsNullOrEmpty(GetCountryName()))
                {
                    country = countries.SingleOrDefault(c => StringUtil.AreStringsEqualCaseInsensitive(c, GetCountryName()));
                }

                // EditValue updates country through ref. The box changes only when the dialog
                // returns true.
                var select = DialogHelper.EditValue(countries, ref country, null, "Select Country", Window.GetWindow(this));

                if (select)
                {
                    SetCountryName(country as string);
                }
            }
            catch (Exception exception)
            {
                AppContext2.Critical(exception, "Error selecting the requested country.");
            }
        }

        /// <summary>
        /// Maps AccountTypeCombo to a tri-state value: index 0 is false, index 1 is true, and
        /// anything else (no selection) is null.
        /// </summary>
        private bool? GetRequestLicenseShowAs()
        {
            switch (AccountTypeCombo.SelectedIndex)
            {
                case 0:
                    return false;
                case 1:
                    return true;
                default:
                    return null;
            }
        }
        private string GetCompanyName()
        {
            return CompanyNameBox.Text.Trim();
        }

        private string GetCountryName()
        {
            return CountryBox.Text.Trim();
        }

        private void SetCountryName(string valCountry)
        {
            CountryBox.Text = valCountry;
        }

        private bool GetCompanyIsChecked()
        {
            return CompanyToggle.IsChecked.Value;
        }

        /// <summary>
        /// Reads CompanyNameInput, the same box SetRequestLicenseEmail writes and
        /// RdoCompanies_CheckedChanged shows or hides.
        /// </summary>
        private string GetRequestLicenseEmail()
        {
            return CompanyNameInput.Text.Trim();
        }

        private void SetRequestLicenseEmail(string valEmail)
        {
            CompanyNameInput.Text = valEmail;
        }

        private bool GetCountryIsChecked()
        {
            return PersonalToggle.IsChecked.Value;
        }

        private string GetRequestLicenseCountryName()
        {
            return PersonalNameInput.Text.Trim();
        }

        private string GetContactEmail()
        {
            return ContactEmailBox.Text.Trim();
        }

        /// <summary>
        /// The checks run in order, and only the first failing one writes its message to
        /// EmailError. The remaining format check goes through ValidateEmail on CompanyNameInput.
        /// Only after every check passes is the trial account created, with the button disabled and
        /// the cursor handled as in the other network steps.
        /// </summary>
        private async void RequestForAccess()
        {
            if (string.IsNullOrEmpty(GetCompanyName()))
            {
                SetMessageEditLabelJustifiedToRequestNewLicense("Email field cannot be empty");
            }
            else if (string.IsNullOrEmpty(GetCountryName()))
            {
                SetMessageEditLabelJustifiedToRequestNewLicense("First name field cannot be empty");
            }
            else if (!GetCompanyIsChecked() && !GetCountryIsChecked())
            {
                SetMessageEditLabelJustifiedToRequestNewLicense("You need to enter either a company or a country");
            }
            else if (GetCompanyIsChecked() && string.IsNullOrEmpty(GetRequestLicenseEmail()))
            {
                SetMessageEditLabelJustifiedToRequestNewLicense("Company field cannot be empty");
            }
            else if (GetCountryIsChecked() && string.IsNullOrEmpty(GetRequestLicenseCountryName()))
            {
                SetMessageEditLabelJustifiedToRequestNewLicense("Country field cannot be empty");
            }
            else if (ValidateEmail(GetRequestLicenseEmail(), EmailError))
            {
                try
                {
                    SubmitButton.IsEnabled = false;

                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    await LicenseClient.CreateTrialAccount(
                        GetCompanyName(),
                        GetCountryName(),
                        GetCompanyIsChecked() ? GetRequestLicenseEmail() : string.Empty,
                        GetCountryIsChecked() ? GetRequestLicenseCountryName() : string.Empty,
                        GetContactEmail());

                    Mouse.OverrideCursor = null;

                    MessageDialogs.Info("Access request processed successfully.");

                    ShowScreen(Screens.ForgotLicenseKey);
                }
                catch (Exception exception)
                {
                    Mouse.OverrideCursor = null;

                    MessageDialogs.Error("Error processing your access request. " + exception.Message);
                }
                finally
                {
                    SubmitButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Only account type index 1 submits an access request. Index 0 goes directly to
        /// ForgotLicenseKey, and a null type cannot reach here because Submit is disabled then.
        /// </summary>
        private void RequestForLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetRequestLicenseShowAs() == true)
            {
                RequestForAccess();
                return;
            }

            ShowScreen(Screens.ForgotLicenseKey);
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(Screens.Start);
        }

        private void SerialTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Activate is enabled only while the trimmed serial text is non-empty.
            ActivateSerialButton.IsEnabled = !string.IsNullOrEmpty(GetSerialText());
        }

        private void SerialTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Login();
            }
        }

        private void BtnContinueLater_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(Screens.Exit);
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }

        /// <summary>
        /// The serial text must pass ValidateEmail against SerialEmailError before StageLicense is
        /// called. On success the wizard moves to Exit; on failure it stays on this screen with an
        /// error dialog, and finally re-enables the button either way.
        /// </summary>
        private async void Login()
        {
            if (ValidateEmail(GetSerialText(), SerialEmailError))
            {
                try
                {
                    ActivateSerialButton.IsEnabled = false;

                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    await LicenseClient.StageLicense(GetSerialText());

                    Mouse.OverrideCursor = null;

                    MessageDialogs.Info("License staged successfully.");

                    ShowScreen(Screens.Exit);
                }
                catch (Exception exception)
                {
                    Mouse.OverrideCursor = null;

                    MessageDialogs.Error("Error staging your product license. " + exception.Message);
                }
                finally
                {
                    ActivateSerialButton.IsEnabled = true;
                }
            }
        }

        private string GetSerialText()
        {
            return SerialTextBox.Text.Trim();
        }

        private void SetSerialText(string valSerial)
        {
            SerialTextBox.Text = valSerial;
        }

        private void OnFinished()
        {
            // The null-conditional call makes raising Finished a no-op when nothing is subscribed.
            Finished?.Invoke(this, System.EventArgs.Empty);
        }

        private void ShowMainWindow_Completed(object sender, System.EventArgs e)
        {
            OnFinished();
        }

        /// <summary>
        /// Shares EmailError with ValidateEmail, so a required-field message replaces any earlier
        /// format message in that label.
        /// </summary>
        private void SetMessageEditLabelJustifiedToRequestNewLicense(string val)
        {
            EmailError.Text = val;
            WpfUtil.SetVisibility(true, EmailError);
            EmailError.BringIntoView();
        }
    }
}
