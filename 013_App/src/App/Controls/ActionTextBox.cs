/*
 * Extends the WPF TextBox with a templated action button that either runs a caller-supplied text
 * transform or clears the text, plus a placeholder label and deferred initial text. Each Configure
 * method swaps in textBoxControlTemplate, applies it at once and looks up the PART_ elements, so
 * those fields stay null until one of them, LoadTemplateParts or a message method has run. Both a
 * button click and the Enter key go through RunActionAsync, which writes the handler's result to
 * Text and then raises the private event managed by AddActionRequestedHandler. Focus and text
 * changes recompute which of the label and the button are shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

// Modifications to the default built in Textbox control to support
// a clear text button inside the control

internal class ActionTextBox : System.Windows.Controls.TextBox
{
    #region Constructor

    public ActionTextBox()
    {
        // FindResource throws if the key is missing, and a resource that is not a Style becomes
        // null through the cast.
        Style = FindResource("textBoxStyle") as Style;
        Loaded += TextBox_Loaded;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Raised only by OnActionRequested after an action has written new text, not on every text
    /// change.
    /// </summary>
    private event EventHandler TextChangedEvent;

    #endregion

    #region Fields
  
    Border clearTextButton;
    Image clearTextImage;
    TextBlock label;
    Border translateTextButton;
    
    Func<string, string> translateHandlerFunc;
    Func<string, Task<string>> translateAsyncHandlerFunc;

    /// <summary>
    /// True only while TextBox_Loaded applies deferred text, so OnTextChanged skips base handling
    /// and no TextChanged event is raised for it.
    /// </summary>
    bool beingSetProgramatically = false;
    /// <summary>
    /// Holds text passed to SetTextOrDefer before the control loaded; emptied once applied.
    /// </summary>
    string preload = string.Empty;

    #endregion

    #region OnEvent

    private void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
        // An empty preload means nothing was deferred, so any existing text is left as is.
        if (!string.IsNullOrEmpty(preload))
        {
            beingSetProgramatically = true;
            Text = preload;
            beingSetProgramatically = false;
            preload = string.Empty;
        }
    }

    override protected void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // RunActionAsync is async void, so with an async handler the base key handling runs
            // before the new text is written.
            RunActionAsync();
        }

        base.OnKeyDown(e);
    }

    override protected void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        SetLabelVisibility();

        base.OnGotKeyboardFocus(e);
    }
    
    override protected void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        SetLabelVisibility();

        base.OnLostKeyboardFocus(e);
    }
    
    override protected void OnTextChanged(TextChangedEventArgs e)
    {
        // Skipping base suppresses the TextChanged routed event, so handlers such as
        // extTextBox_TextChanged miss preloaded text; the label is still updated below.
        if (!beingSetProgramatically)
        {
            base.OnTextChanged(e);
        }

        SetLabelVisibility();
    }

    #endregion

    #region Public Methods
    public void LoadTemplateParts()
    {
        // Applying the template right away makes GetTemplateChild return the new parts instead of
        // null.
        this.Template = FindResource("textBoxControlTemplate") as ControlTemplate;
        ApplyTemplate();

        // This uses the same PART_ClearTextButton name as clearTextButton, so both fields refer to
        // one element, whose visibility SetLabelVisibility sets from the hint-suppressed flag.
        translateTextButton = GetTemplateChild("PART_ClearTextButton") as Border;
        if (translateTextButton != null)
        {
            translateTextButton.ToolTip = Localizer.Localize("FuiM9iNjU_RkVj_8EPjW");
        }

        SetLabelVisibility();
    }

    public void ConfigureAsyncAction(ImageSource clearText, 
                                string lClearText, Func<string, string> onClearTextSync)
    {
        // Detaching first keeps repeated configuration from running the action more than once per
        // click.
        if (clearTextButton != null)
        {
            clearTextButton.MouseLeftButtonUp -= ClearTextButton_MouseLeftButtonUp;
        }
            
        this.Template = FindResource("textBoxControlTemplate") as ControlTemplate;
        ApplyTemplate();

        clearTextButton = GetTemplateChild("PART_ClearTextButton") as Border;

        // Handler, image and tooltip are set only when the button part exists; otherwise the
        // earlier handler fields stay as they were.
        if (clearTextButton != null)
        {
            this.translateHandlerFunc = onClearTextSync;
            this.translateAsyncHandlerFunc = null;

            clearTextButton.MouseLeftButtonUp +=
                                    new MouseButtonEventHandler(ClearTextButton_MouseLeftButtonUp);

            clearTextImage = GetTemplateChild("PART_ClearTextImage") as Image;
            if (clearTextImage != null)
            {
                clearTextImage.Source = clearText;
                clearTextImage.ToolTip = lClearText;
            }

            translateTextButton = GetTemplateChild("PART_ClearTextButton") as Border;
            if (translateTextButton != null)
            {
                translateTextButton.ToolTip = Localizer.Localize("FuiM9iNjU_RkVj_8EPjW");
            }

            // The SetLabelVisibility call right after resets this same element's visibility from
            // GetHintSuppressed.
            ShowAction();

            SetLabelVisibility();
        }
    }

    public void ConfigureAsyncAction(ImageSource clearText,
                                string lClearText, Func<string, Task<string>> onClearTextAsync)
    {
        if (clearTextButton != null)
        {
            clearTextButton.MouseLeftButtonUp -= ClearTextButton_MouseLeftButtonUp;
        }

        this.Template = FindResource("textBoxControlTemplate") as ControlTemplate;
        ApplyTemplate();

        clearTextButton = GetTemplateChild("PART_ClearTextButton") as Border;

        // Unlike the synchronous overload, only the handler and click subscription depend on the
        // button part; image and tooltip are set either way.
        if (clearTextButton != null)
        {
            // Clearing the other handler matters because RunActionAsync tries the synchronous one
            // first.
            this.translateAsyncHandlerFunc = onClearTextAsync;
            this.translateHandlerFunc = null;

            clearTextButton.MouseLeftButtonUp +=
                                    new MouseButtonEventHandler(ClearTextButton_MouseLeftButtonUp);
        }

        clearTextImage = GetTemplateChild("PART_ClearTextImage") as Image;
        if (clearTextImage != null)
        {
            clearTextImage.Source = clearText;
            clearTextImage.ToolTip = lClearText;
        }

        translateTextButton = GetTemplateChild("PART_ClearTextButton") as Border;
        if (translateTextButton != null)
        {
            translateTextButton.ToolTip = Localizer.Localize("FuiM9iNjU_RkVj_8EPjW");
        }

        ShowAction();

        SetLabelVisibility();
    }

    private void ClearTextButton_MouseLeftButtonUp(object? sender, MouseButtonEventArgs e)
    {
        RunActionAsync();

        e.Handled = true;
    }

    /// <summary>
    /// Clear mode starts disabled and enables the button only while text is non-empty, through the
    /// TextChanged handler, and on load for text set before it.
    /// </summary>
    public void ConfigureClearMode()
    {
        if (clearTextButton != null)
        {
            clearTextButton.MouseLeftButtonUp -= ClearTextButton_MouseLeftButtonUp;
        }
        // With both handlers null, RunActionAsync does nothing in this mode, including on Enter;
        // clicks go to ClearTextButton_MouseLeftButtonUp_Clear instead.
        this.translateHandlerFunc = null;
        this.translateAsyncHandlerFunc = null;

        this.Template = FindResource("textBoxControlTemplate") as ControlTemplate;
        ApplyTemplate();

        clearTextButton = GetTemplateChild("PART_ClearTextButton") as Border;
        if (clearTextButton != null)
        {
            clearTextButton.MouseLeftButtonUp +=
                                new MouseButtonEventHandler(ClearTextButton_MouseLeftButtonUp_Clear);
        }

        clearTextImage = GetTemplateChild("PART_ClearTextImage") as Image;
        if (clearTextImage != null)
        {
            clearTextImage.Source = IconLoader.Load(RC.ImageClearText);
            clearTextImage.ToolTip = RC.ImageClearText;
        }

        translateTextButton = GetTemplateChild("PART_ClearTextButton") as Border;
        if (translateTextButton != null)
        {
            translateTextButton.ToolTip = Localizer.Localize("FuiM9iNjU_RkVj_8EPjW");
        }

        // Starts disabled and dimmed, so an empty box shows an inactive button until the handlers
        // below see text.
        SetActionEnabled(false);

        TextChanged += extTextBox_TextChanged;
        // Loaded recomputes the state because preloaded text bypasses the TextChanged event; this
        // handler is added after the constructor's TextBox_Loaded.
        Loaded += (sender, e) => SetActionEnabled(!string.IsNullOrEmpty(this.Text));
    }

    public async void RunActionAsync()
    {
        // Disabling through SetActionEnabled blocks the Enter key path as well as clicks.
        if (clearTextButton == null || !clearTextButton.IsEnabled)
        {
            return;
        }

        // The synchronous handler wins if both are set; a null result leaves Text unchanged and
        // raises no event. For example, a handler returning "ABC" for "abc" sets Text, which
        // raises TextChanged, then notifies action listeners.
        if (translateHandlerFunc != null)
        {
            var translated = translateHandlerFunc(Text);
            if (translated != null)
            {
                Text = translated;
                OnActionRequested(EventArgs.Empty);
            }
        }
        else if (translateAsyncHandlerFunc != null)
        {
            var translated = await translateAsyncHandlerFunc(Text);
            if (translated != null)
            {
                Text = translated;
                OnActionRequested(EventArgs.Empty);
            }
        }
    }

    public void SetActionEnabled(bool enabled)
    {
        if (clearTextButton != null && clearTextImage != null)
        {
            clearTextButton.IsEnabled = enabled;
            // Both parts must exist for any change; a disabled button is drawn at 30% opacity.
            clearTextImage.Opacity = enabled ? 1d : 0.3;
        }
    }

    public void HideAction()
    {
        if (clearTextButton != null)
        {
            WpfUtil.SetVisibility(false, clearTextButton);
        }
    }

    public void ShowAction()
    {
        if (clearTextButton != null)
        {
            WpfUtil.SetVisibility(true, clearTextButton);
        }
    }

    public void ResetAction()
    {
        if (clearTextButton != null)
        {
            // The button is hidden, not removed, so a later Configure call can show it again.
            clearTextButton.MouseLeftButtonUp -= ClearTextButton_MouseLeftButtonUp;
        }

        translateAsyncHandlerFunc = null;
        translateHandlerFunc = null;

        HideAction();
    }

    public virtual void ShowMessage(string label)
    {
        // The label template must supply PART_Text; SetMessageText applies the template before
        // looking it up.
        this.Template = FindResource("textBoxControlLabelTemplate") as ControlTemplate;

        SetMessageText(label);
    }

    public void SetMessageText(string text)
    {
        ApplyTemplate();

        label = GetTemplateChild("PART_Text") as TextBlock;

        if (label != null)
        {
            label.Text = text;
        }

        SetLabelVisibility();
    }

    public bool TryExecuteAction(string invalidMessage, 
                            bool displayCallout,
                                    Action? onCallout, bool autoClose)
    {
        return ValidationHelper.ValidateTextBox(this, invalidMessage, 
                                            displayCallout, onCallout, autoClose);
    }

    public bool ValidateEmail(Action onCallout)
    {
        // Surrounding whitespace is ignored for the check, but Text itself is not trimmed.
        if (!HelperUtil.IsValidEmail(this.Text.Trim()))
        {
            // On failure the callback runs before focus moves here and the error dialog opens.
            if (onCallout != null) onCallout();

            this.Focus();

            MessageDialogs.ShowError("p9UZPc37OUORIMnNNHJm", (DependencyObject)this);

            return false;
        }

        return true;
    }

    public void SetBackgroundBrush(Brush backgroundColor)
    {
        // Applying the template first makes PART_Border available; without that part the call does
        // nothing.
        ApplyTemplate();

        var border = GetTemplateChild("PART_Border") as Border;
        if (border != null)
        {
            border.Background = backgroundColor;
        }
    }

    public void SetCornerRadius(double radius)
    {
        // Same lookup as SetBackgroundBrush; the one radius is used for all four corners.
        ApplyTemplate();

        var border = GetTemplateChild("PART_Border") as Border;
        if (border != null)
        {
            border.CornerRadius = new CornerRadius(radius);
        }
    }
    #endregion
    
    #region Preset X and Translate Methods
    public string GetText()
    {
        return this.Text;
    }
    public void SetTextOrDefer(string text)
    {
        // Before load, text is held and applied by TextBox_Loaded without raising TextChanged; a
        // second call before load replaces the held value.
        if (this.IsLoaded)
        {
            this.Text = text;
        }
        else
        {
            this.preload = text;
        }
    }

    /// <summary>
    /// Drives the PART_ClearTextButton visibility in SetLabelVisibility rather than the label's.
    /// </summary>
    private bool forceAlwaysLabel = false;
    public bool GetHintSuppressed()
    {
        return this.forceAlwaysLabel;
    }
    public void SetHintSuppressed(bool state)
    {
        this.forceAlwaysLabel = state;

        SetLabelVisibility();
    }
    
    public void AddActionRequestedHandler(EventHandler eventHandler)
    {
        this.TextChangedEvent += eventHandler;
    }

    public void RemoveActionRequestedHandler(EventHandler eventHandler)
    {
        this.TextChangedEvent -= eventHandler;
    }

    protected virtual void OnActionRequested(EventArgs e)
    {
        // Listeners receive this control as sender; with none attached nothing happens.
        TextChangedEvent?.Invoke(this, e);
    }

    private void ClearTextButton_MouseLeftButtonUp_Clear(object sender, MouseButtonEventArgs e)
    {
        // Setting Text to empty raises TextChanged, which disables the button through
        // extTextBox_TextChanged.
        this.Text = string.Empty;
        e.Handled = true;
    }
    #endregion
    
    #region Private Helper Methods

    private void SetLabelVisibility()
    {
        if (translateTextButton != null)
        {
            WpfUtil.SetVisibility(GetHintSuppressed(), translateTextButton);
        }

        if (label != null)
        {
            // The label acts as a placeholder: shown only when focus is elsewhere and Text is
            // null, empty or whitespace.
            WpfUtil.SetVisibility(!IsKeyboardFocusWithin && string.IsNullOrWhiteSpace(Text), label);
        }
    }

    private void extTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Whitespace-only text still enables the button, since only null or empty text disables
        // it.
        SetActionEnabled(!string.IsNullOrEmpty(this.Text));
    }

    #endregion
}
