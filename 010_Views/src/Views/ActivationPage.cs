/*
 * Runs a multi-step activation wizard inside a WPF user control, where a single ActivationStep
 * value decides which of five content grids is on screen. Button, key and text handlers wired up
 * in Connect call SetStep, which records the step being left in previousStep before switching grid
 * visibility, so back navigation and the Activating layout both rely on that order. The two email
 * steps check input with ValidateEmail, await an ActivationClient call under a wait cursor and
 * advance only when it succeeds. Reaching Done saves settings through AppServices and plays a
 * panel animation whose completion raises Finished.
 */
namespace Views
{

internal sealed partial class ActivationPage : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
{
    /// <summary>
    /// Step whose grid is currently shown; only SetStep writes it.
    /// </summary>
    private ActivationStep currentStep;

    /// <summary>
    /// Step that was current before the latest SetStep call; LicenseBackButton_Click returns to it,
    /// and the Activating case reads it to decide whether secondEmailNextButton appears.
    /// </summary>
    private ActivationStep previousStep;

    internal global::System.Windows.Controls.Grid rootGrid;

    internal global::System.Windows.Controls.Border leftPanelBorder;

    internal global::System.Windows.Controls.Border revealBorder;

    internal global::System.Windows.Controls.Grid headerGrid;

    internal global::System.Windows.Controls.Grid welcomeGrid;

    internal global::Views.RadioButtonListControl licenseTypeSelector;

    internal global::Views.DragAwareCheckBox agreementCheckBox;

    internal global::System.Windows.Controls.Grid licenseKeyGrid;

    internal global::Views.RadioButtonListControl setupSelector;

    internal global::System.Windows.Controls.Grid emailGrid;

    internal global::System.Windows.Controls.TextBox emailTextBox;

    internal global::Views.ThemedImageControl emailInput;

    internal global::System.Windows.Controls.Button emailNextButton;

    internal global::System.Windows.Controls.Grid completeGrid;

    internal global::Views.FileDialogs licenseKeyInput;

    internal global::Views.ThemedImageControl licenseErrorLabel;

    internal global::System.Windows.Controls.Button licenseNextButton;

    internal global::System.Windows.Controls.Grid activatingGrid;

    internal global::System.Windows.Controls.TextBox secondEmailTextBox;

    internal global::Views.ThemedImageControl secondEmailInput;

    internal global::System.Windows.Controls.Button secondEmailNextButton;

    internal global::System.Windows.Controls.Button confirmButton;

    internal global::System.Windows.Controls.Border rightPanelBorder;

    internal global::System.Windows.Controls.Button exitButton;

    internal global::System.Windows.Controls.Border accentBorder;

    /// <summary>
    /// Set on the first InitializeComponent call so the markup is loaded at most once per instance;
    /// Connect also sets it for unknown ids.
    /// </summary>
    private bool contentLoaded;

    public ActivationPage()
    {
        // This must run first: it fills rootGrid and the grid fields through Connect, and both the
        // next call and SetStep dereference them.
        InitializeComponent();
        ItemHighlighter.byi<global::System.Windows.Controls.Button>(rootGrid, ResourceStrings.Lookup(1419669679));
        // Starting at Welcome shows the welcome grid and hides the other four, whatever visibility
        // the markup gave them.
        SetStep(ActivationStep.Welcome);
    }

    private void WelcomeNextButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        // The selector index picks the next step: 0 goes to LicenseKey, 1 goes straight to
        // Activating (so previousStep is Welcome and secondEmailNextButton is shown), 2 goes to
        // Complete. Any other index, such as -1 with nothing selected, leaves the step unchanged.
        switch (licenseTypeSelector.SelectedIndex)
        {
            case 0:
            SetStep(ActivationStep.LicenseKey);
            break;

            case 1:
            SetStep(ActivationStep.Activating);
            break;

            case 2:
            SetStep(ActivationStep.Complete);
            break;

        }
    }

    private void SetupBackButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        // Always returns to Welcome rather than to previousStep.
        SetStep(ActivationStep.Welcome);
    }

    private void SetupNextButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        // Index 0 leads to the Email step and 1 skips straight to Complete; any other value does
        // nothing.
        switch (setupSelector.SelectedIndex)
        {
            case 0:
            SetStep(ActivationStep.Email);
            break;

            case 1:
            SetStep(ActivationStep.Complete);
            break;

        }
    }

    private void EmailTextBox_TextChanged(object e, global::System.Windows.Controls.TextChangedEventArgs v)
    {
        // GetEmail trims, so text made only of whitespace keeps the next button disabled.
        emailNextButton.IsEnabled = !string.IsNullOrEmpty(GetEmail());
    }

    private void EmailTextBox_KeyDown(object e, global::System.Windows.Input.KeyEventArgs v)
    {
        // Return submits even while the next button is disabled; SubmitEmail then relies on
        // ValidateEmail, which rejects empty text.
        if (v.Key == global::System.Windows.Input.Key.Return)
        {
            SubmitEmail();
        }
    }

    private void EmailBackButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        // Goes back to LicenseKey, not to the step stored in previousStep.
        SetStep(ActivationStep.LicenseKey);
    }

    private void EmailNextButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        SubmitEmail();
    }

    /// <summary>
    /// Runs as async void from UI handlers; an exception from the awaited call or the steps after
    /// it is caught below and shown, so the step stays at Email.
    /// </summary>
    private async void SubmitEmail()
    {
        // Validation also sets the emailInput control's text and visibility; when it fails nothing
        // else happens here.
        if (ValidateEmail(GetEmail(), emailInput))
        {
            try
            {
                // The wait cursor is cleared separately on the success and failure paths because
                // there is no finally block; both resets must stay or the cursor remains busy.
                global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Wait;
                await ActivationClient.chx(GetEmail());
                global::System.Windows.Input.Mouse.OverrideCursor = null;
                MessageService.dxq(ResourceStrings.Lookup(1419710795));
                // Copies the submitted address into the second email box so that step starts
                // pre-filled; changing the text raises SecondEmailTextBox_TextChanged, which
                // enables confirmButton.
                SetSecondEmail(GetEmail());
                SetStep(ActivationStep.Complete);
            }
            catch (global::System.Exception ex)
            {
                global::System.Windows.Input.Mouse.OverrideCursor = null;
                // The looked-up prefix is joined directly to the exception message with no
                // separator added here.
                MessageService.ShowError((ResourceStrings.Lookup(1419710734) + ex.Message));
            }
        }
    }

    private void LicenseKeyInput_TextChanged(object e, global::System.Windows.Controls.TextChangedEventArgs v)
    {
        // Any earlier error is cleared as soon as the key text changes, and the next button is
        // enabled only while the text is non-empty.
        licenseNextButton.IsEnabled = !string.IsNullOrEmpty(licenseKeyInput.ohn());
        licenseErrorLabel.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd = string.Empty;
        global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new global::System.Windows.UIElement[] { licenseErrorLabel });
    }

    private void LicenseBackButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        // SetStep overwrites previousStep with the step being left, so pressing back twice in a
        // row toggles between the same two steps instead of walking further back.
        SetStep(previousStep);
    }

    private void LicenseNextButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        LicenseService.aqm(false, licenseKeyInput.ohn());
        // When aqq returns true after aqm has been given the key text, the text from aqt is shown
        // in licenseErrorLabel and the next button stays disabled until the text changes again;
        // the step does not move.
        if (LicenseService.aqq())
        {
            licenseErrorLabel.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd = LicenseService.aqt();
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(true, new global::System.Windows.UIElement[] { licenseErrorLabel });
            licenseNextButton.IsEnabled = false;
            return;
        }

        // Only on the accepted path is the key text stored on gpc(), followed by gqe() and
        // gpu().rpy(), before the error label is cleared and the wizard moves to Activating.
        AppServices.gpc().LicenseKeyFilePath = licenseKeyInput.ohn();
        AppServices.gqe();
        AppServices.gpu().rpy();
        licenseErrorLabel.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd = string.Empty;
        global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new global::System.Windows.UIElement[] { licenseErrorLabel });
        SetStep(ActivationStep.Activating);
    }

    private void SecondEmailTextBox_TextChanged(object e, global::System.Windows.Controls.TextChangedEventArgs v)
    {
        // Same non-empty rule as the first email box, here gating confirmButton.
        confirmButton.IsEnabled = !string.IsNullOrEmpty(GetSecondEmail());
    }

    private void SecondEmailTextBox_KeyDown(object e, global::System.Windows.Input.KeyEventArgs v)
    {
        // As with the first box, Return bypasses the disabled button and leaves rejection of empty
        // text to ValidateEmail.
        if (v.Key == global::System.Windows.Input.Key.Return)
        {
            SubmitSecondEmail();
        }
    }

    private void SecondEmailNextButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        // Returns to Welcome; this button is visible only when Activating was entered directly
        // from Welcome.
        SetStep(ActivationStep.Welcome);
    }

    private void SkipButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        // Ends the wizard through Done without sending the second address.
        SetStep(ActivationStep.Done);
    }

    private void ConfirmButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        SubmitSecondEmail();
    }

    /// <summary>
    /// Follows the same pattern as SubmitEmail for the second address, but calls chy and ends the
    /// wizard with Done instead of moving to Complete.
    /// </summary>
    private async void SubmitSecondEmail()
    {
        if (ValidateEmail(GetSecondEmail(), secondEmailInput))
        {
            try
            {
                global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Wait;
                await ActivationClient.chy(GetSecondEmail());
                global::System.Windows.Input.Mouse.OverrideCursor = null;
                MessageService.dxq(ResourceStrings.Lookup(1419710719));
                // Done starts the closing animation, so Finished follows about 500 ms later.
                SetStep(ActivationStep.Done);
            }
            catch (global::System.Exception ex)
            {
                global::System.Windows.Input.Mouse.OverrideCursor = null;
                MessageService.ShowError((ResourceStrings.Lookup(1419710617) + ex.Message));
            }
        }
    }

    private void ExitButton_Click(object e, global::System.Windows.RoutedEventArgs v)
    {
        // Exit takes the same path as Skip.
        SetStep(ActivationStep.Done);
    }

    private ActivationStep GetCurrentStep()
    {
        return currentStep;
    }

    private void SetStep(ActivationStep e)
    {
        // previousStep must be saved before currentStep is overwritten; swapping these two lines
        // would make previousStep equal to the new step.
        previousStep = currentStep;
        currentStep = e;
        // Each visible case shows exactly one grid and hides the other four; a new grid must be
        // added to every hide list or it can stay visible next to another one.
        switch (currentStep)
        {
            case ActivationStep.Welcome:
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(true, new global::System.Windows.UIElement[] { welcomeGrid });
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new global::System.Windows.UIElement[] { licenseKeyGrid, emailGrid, completeGrid, activatingGrid });
            break;

            case ActivationStep.LicenseKey:
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(true, new global::System.Windows.UIElement[] { licenseKeyGrid });
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new global::System.Windows.UIElement[] { welcomeGrid, emailGrid, completeGrid, activatingGrid });
            break;

            case ActivationStep.Email:
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(true, new global::System.Windows.UIElement[] { emailGrid });
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new global::System.Windows.UIElement[] { welcomeGrid, licenseKeyGrid, completeGrid, activatingGrid });
            break;

            case ActivationStep.Complete:
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(true, new global::System.Windows.UIElement[] { completeGrid });
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new global::System.Windows.UIElement[] { welcomeGrid, licenseKeyGrid, emailGrid, activatingGrid });
            break;

            case ActivationStep.Activating:
            // secondEmailNextButton is shown only when Activating follows Welcome directly;
            // arriving from LicenseKey hides it.
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(previousStep == ActivationStep.Welcome, new global::System.Windows.UIElement[] { secondEmailNextButton });
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(true, new global::System.Windows.UIElement[] { activatingGrid });
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new global::System.Windows.UIElement[] { welcomeGrid, licenseKeyGrid, emailGrid, completeGrid });
            break;

            case ActivationStep.Done:
            // Done changes no grid visibility: it sets FirstScreenCompleted, calls gqe() and
            // starts the animation, leaving the last grid on screen while the panels resize.
            AppServices.gpc().FirstScreenCompleted = true;
            AppServices.gqe();
            PlayCompletionAnimation();
            break;

        }
    }

    private void PlayCompletionAnimation()
    {
        // Hidden, unlike Collapsed, keeps the border's layout space while it disappears.
        revealBorder.Visibility = global::System.Windows.Visibility.Hidden;
        global::System.Windows.Media.Animation.Storyboard storyboard;
        // All three animations share this 500 ms duration and a quartic ease-out, whose eased
        // progress is 1 - (1 - t)^4. At t = 0.5 that gives 0.9375, so after 250 ms the left panel
        // is about 80 + 0.9375 × 270 ≈ 333 units wide and the right panel 80 + 0.9375 × 160 = 230.
        global::System.Windows.Duration duration = global::System.TimeSpan.FromMilliseconds(500.0);
        global::System.Windows.Media.Animation.EasingFunctionBase easing = new global::System.Windows.Media.Animation.QuarticEase() { EasingMode = global::System.Windows.Media.Animation.EasingMode.EaseOut };
        global::System.Windows.Media.Animation.DoubleAnimation leftWidthAnimation = new global::System.Windows.Media.Animation.DoubleAnimation() { From = 80.0, To = 350.0, EasingFunction = easing, Duration = duration };
        global::System.Windows.Media.Animation.DoubleAnimation rightWidthAnimation = new global::System.Windows.Media.Animation.DoubleAnimation() { From = 80.0, To = 240.0, EasingFunction = easing, Duration = duration };
        global::System.Windows.Media.Animation.DoubleAnimation accentHeightAnimation = new global::System.Windows.Media.Animation.DoubleAnimation() { From = 1.0, To = 28.0, EasingFunction = easing, Duration = duration };
        global::System.Windows.Media.Animation.Storyboard.SetTargetProperty(leftWidthAnimation, new global::System.Windows.PropertyPath(global::System.Windows.FrameworkElement.WidthProperty));
        global::System.Windows.Media.Animation.Storyboard.SetTarget(leftWidthAnimation, leftPanelBorder);
        global::System.Windows.Media.Animation.Storyboard.SetTargetProperty(rightWidthAnimation, new global::System.Windows.PropertyPath(global::System.Windows.FrameworkElement.WidthProperty));
        global::System.Windows.Media.Animation.Storyboard.SetTarget(rightWidthAnimation, rightPanelBorder);
        global::System.Windows.Media.Animation.Storyboard.SetTargetProperty(accentHeightAnimation, new global::System.Windows.PropertyPath(global::System.Windows.FrameworkElement.HeightProperty));
        global::System.Windows.Media.Animation.Storyboard.SetTarget(accentHeightAnimation, accentBorder);
        // The storyboard's own Duration matches its children, so Completed fires when all three
        // animations end together.
        storyboard = new global::System.Windows.Media.Animation.Storyboard() { Duration = duration };
        storyboard.Children.Add(leftWidthAnimation);
        storyboard.Children.Add(rightWidthAnimation);
        storyboard.Children.Add(accentHeightAnimation);
        // This subscription is the only route to RaiseFinished in this sealed class, so Finished
        // is raised only after Done has run and the animation has ended.
        storyboard.Completed += new global::System.EventHandler(Storyboard_Completed);
        // SnapshotAndReplace replaces any animation already running on these properties instead of
        // composing with it; the last argument makes the storyboard controllable.
        this.BeginStoryboard(storyboard, global::System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
    }

    public event global::System.EventHandler Finished;

    protected void RaiseFinished()
    {
        // With no subscriber the null-conditional call does nothing.
        Finished?.Invoke(this, global::System.EventArgs.Empty);
    }

    public bool IsAgreementChecked()
    {
        // Reads the agreement box directly; none of the navigation handlers on this page check it
        // before moving on.
        return agreementCheckBox.IsChecked.Value;
    }

    private string GetEmail()
    {
        // Trimmed so that surrounding whitespace never reaches validation, the button checks or
        // ActivationClient.
        return emailTextBox.Text.Trim();
    }

    private void SetEmail(string e)
    {
        emailTextBox.Text = e;
    }

    private string GetSecondEmail()
    {
        return secondEmailTextBox.Text.Trim();
    }

    private void SetSecondEmail(string e)
    {
        secondEmailTextBox.Text = e;
    }

    /// <summary>
    /// Returns true only for non-empty text accepted by HelperUtil.IsValidEmail, and makes the
    /// given control visible whenever it returns false and hidden when it returns true.
    /// </summary>
    public static bool ValidateEmail(string e, ThemedImageControl v)
    {
        bool isValid = false;
        // Trimming here makes the result independent of the caller; "   " becomes empty, skips the
        // inner block and leaves isValid false.
        e = e.Trim();
        if (!string.IsNullOrEmpty(e))
        {
            isValid = global::Morph.CSContracts.Util.HelperUtil.IsValidEmail(e);
            if (!isValid)
            {
                v.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd = ResourceStrings.Lookup(1419710768);
            }
            else
            {
                v.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd = string.Empty;
            }
        }

        // For empty input the control becomes visible with whatever text it already held, since
        // only the non-empty branch sets that text.
        global::Morph.CSContracts.Util.WpfUtil.SetVisibility(!isValid, new global::System.Windows.UIElement[] { v });
        return isValid;
    }

    /// <summary>
    /// Loads the page's markup from the relative resource URI; during loading WPF calls Connect for
    /// each named element, which fills the fields and attaches the handlers.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void InitializeComponent()
    {
        if (contentLoaded)
        {
            return;
        }

        contentLoaded = true;
        global::System.Uri resourceLocater = new global::System.Uri(ResourceStrings.Lookup(1419710944), global::System.UriKind.Relative);
        global::System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal global::System.Delegate CreateEventDelegate(global::System.Type delegateType, string handler)
    {
        // Binds a delegate of the requested type to this instance by handler method name.
        return global::System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        // Each connection id stands for one element of the markup; field assignments must stay in
        // line with it, and the handler wiring here is what makes the click, key and text methods
        // above reachable.
        switch (connectionId)
        {
            case 1:
            rootGrid = (global::System.Windows.Controls.Grid)target;
            break;

            case 2:
            leftPanelBorder = (global::System.Windows.Controls.Border)target;
            break;

            case 3:
            revealBorder = (global::System.Windows.Controls.Border)target;
            break;

            case 4:
            headerGrid = (global::System.Windows.Controls.Grid)target;
            break;

            case 5:
            welcomeGrid = (global::System.Windows.Controls.Grid)target;
            break;

            case 6:
            licenseTypeSelector = (global::Views.RadioButtonListControl)target;
            break;

            case 7:
            agreementCheckBox = (global::Views.DragAwareCheckBox)target;
            break;

            case 8:
            ((global::System.Windows.Controls.Button)target).Click += new global::System.Windows.RoutedEventHandler(this.WelcomeNextButton_Click);
            break;

            case 9:
            licenseKeyGrid = (global::System.Windows.Controls.Grid)target;
            break;

            case 10:
            setupSelector = (global::Views.RadioButtonListControl)target;
            break;

            case 11:
            ((global::System.Windows.Controls.Button)target).Click += new global::System.Windows.RoutedEventHandler(this.SetupBackButton_Click);
            break;

            case 12:
            ((global::System.Windows.Controls.Button)target).Click += new global::System.Windows.RoutedEventHandler(this.SetupNextButton_Click);
            break;

            case 13:
            emailGrid = (global::System.Windows.Controls.Grid)target;
            break;

            case 14:
            emailTextBox = (global::System.Windows.Controls.TextBox)target;
            emailTextBox.TextChanged += new global::System.Windows.Controls.TextChangedEventHandler(this.EmailTextBox_TextChanged);
            emailTextBox.KeyDown += new global::System.Windows.Input.KeyEventHandler(this.EmailTextBox_KeyDown);
            break;

            case 15:
            emailInput = (global::Views.ThemedImageControl)target;
            break;

            case 16:
            ((global::System.Windows.Controls.Button)target).Click += new global::System.Windows.RoutedEventHandler(this.EmailBackButton_Click);
            break;

            case 17:
            emailNextButton = (global::System.Windows.Controls.Button)target;
            emailNextButton.Click += new global::System.Windows.RoutedEventHandler(this.EmailNextButton_Click);
            break;

            case 18:
            completeGrid = (global::System.Windows.Controls.Grid)target;
            break;

            case 19:
            licenseKeyInput = (global::Views.FileDialogs)target;
            break;

            case 20:
            licenseErrorLabel = (global::Views.ThemedImageControl)target;
            break;

            case 21:
            ((global::System.Windows.Controls.Button)target).Click += new global::System.Windows.RoutedEventHandler(this.LicenseBackButton_Click);
            break;

            case 22:
            licenseNextButton = (global::System.Windows.Controls.Button)target;
            licenseNextButton.Click += new global::System.Windows.RoutedEventHandler(this.LicenseNextButton_Click);
            break;

            case 23:
            activatingGrid = (global::System.Windows.Controls.Grid)target;
            break;

            case 24:
            secondEmailTextBox = (global::System.Windows.Controls.TextBox)target;
            secondEmailTextBox.TextChanged += new global::System.Windows.Controls.TextChangedEventHandler(this.SecondEmailTextBox_TextChanged);
            secondEmailTextBox.KeyDown += new global::System.Windows.Input.KeyEventHandler(this.SecondEmailTextBox_KeyDown);
            break;

            case 25:
            secondEmailInput = (global::Views.ThemedImageControl)target;
            break;

            case 26:
            secondEmailNextButton = (global::System.Windows.Controls.Button)target;
            secondEmailNextButton.Click += new global::System.Windows.RoutedEventHandler(this.SecondEmailNextButton_Click);
            break;

            case 27:
            ((global::System.Windows.Controls.Button)target).Click += new global::System.Windows.RoutedEventHandler(this.SkipButton_Click);
            break;

            case 28:
            confirmButton = (global::System.Windows.Controls.Button)target;
            confirmButton.Click += new global::System.Windows.RoutedEventHandler(this.ConfirmButton_Click);
            break;

            case 29:
            rightPanelBorder = (global::System.Windows.Controls.Border)target;
            break;

            case 30:
            exitButton = (global::System.Windows.Controls.Button)target;
            exitButton.Click += new global::System.Windows.RoutedEventHandler(this.ExitButton_Click);
            break;

            case 31:
            accentBorder = (global::System.Windows.Controls.Border)target;
            break;

            default:
            // Any id not listed above only marks the content as loaded.
            contentLoaded = true;
            break;
        }
    }

    private void Storyboard_Completed(object e, global::System.EventArgs v)
    {
        // Called when the storyboard from PlayCompletionAnimation ends.
        RaiseFinished();
    }
}

}
