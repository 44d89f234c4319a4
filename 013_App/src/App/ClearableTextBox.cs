/*
 * A TextBox subclass whose control template can carry an action icon, a hint border and a
 * placeholder text block, each found by name after a template is applied. ApplyDefaultTemplate and
 * the configure methods swap in a template resource, call ApplyTemplate, then store the named
 * parts in fields that later methods check for null. The icon either clears the text or runs a
 * caller-supplied sync or async transform, which F4 also triggers, and a transform that returns
 * non-null text raises the Transformed notification. Focus and text changes keep the hint and
 * placeholder visibility current.
 */
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace App;
internal class ClearableTextBox : TextBox
{
    public ClearableTextBox()
    {
        // FindResource throws if the key is not found in the element or application resources, so
        // construction depends on that style being available.
        Style = (Style)FindResource(ResourceText.aqa(1453148183));
    }
    /// <summary>
    /// The template parts below stay null until a configure method finds them, and stay null if the
    /// current template lacks them; each method that uses them checks for null first.
    /// </summary>
    private Border actionButton;
    private Image actionImage;
    private TextBlock placeholderText;
    private Border hintBorder;


    protected override void OnKeyDown(KeyEventArgs e)
    {
        // F4 takes the same path as clicking the icon, and e.Handled is not set, so the key still
        // reaches base handling afterwards.
        if (e.Key == Key.F4)
        {
            TransformTextAsync();
        }

        base.OnKeyDown(e);
    }

    /// <summary>
    /// Placeholder visibility depends on keyboard focus, so it is recomputed both when focus
    /// arrives and when it leaves.
    /// </summary>
    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        UpdateHintVisibility();
        base.OnGotKeyboardFocus(e);
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        UpdateHintVisibility();
        base.OnLostKeyboardFocus(e);
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        // Base raises TextChanged, which also drives OnTextChangedToggleClear once
        // ConfigureDefaultIcon has subscribed it; visibility is then recomputed from the new Text.
        base.OnTextChanged(e);
        UpdateHintVisibility();
    }


    public void ApplyDefaultTemplate()
    {
        // Template parts exist only after ApplyTemplate has run on the new template, so
        // GetTemplateChild must come after it.
        Template = (ControlTemplate)FindResource(ResourceText.aqa(1453148213));
        ApplyTemplate();
        hintBorder = GetTemplateChild(ResourceText.aqa(1453148375)) as Border;
        if (hintBorder != null)
        {
            hintBorder.ToolTip = Localizer.Localize(ResourceText.aqa(1453150601));
        }

        UpdateHintVisibility();
    }

    /// <summary>
    /// Set only when the template has an action button; TransformTextAsync uses this sync transform
    /// in preference to asyncTransform when both are set.
    /// </summary>
    private Func<string, string> transform;
    public void ConfigureAsyncIcon(ImageSource image, string toolTip, Func<string, string> transformFunc)
    {
        Template = (ControlTemplate)FindResource(ResourceText.aqa(1453148213));
        ApplyTemplate();
        // This is a direct cast: a missing part gives null and skips the wiring, while a part of
        // another type throws InvalidCastException.
        actionButton = (Border)GetTemplateChild(ResourceText.aqa(1453151719));
        if (actionButton != null)
        {
            transform = transformFunc;
            actionButton.MouseLeftButtonUp += OnTransformClick;
        }

        actionImage = (Image)GetTemplateChild(ResourceText.aqa(1453148396));
        if (actionImage != null)
        {
            actionImage.Source = image;
            actionImage.ToolTip = toolTip;
        }

        hintBorder = GetTemplateChild(ResourceText.aqa(1453148375)) as Border;
        if (hintBorder != null)
        {
            hintBorder.ToolTip = Localizer.Localize(ResourceText.aqa(1453150601));
        }

        UpdateHintVisibility();
    }
    private Func<string, Task<string>> asyncTransform;
    /// <summary>
    /// Same template setup as the sync overload, but the icon runs a transform that
    /// TransformTextAsync awaits.
    /// </summary>
    public void ConfigureAsyncIcon(ImageSource image, string toolTip, Func<string, Task<string>> transformFunc)
    {
        Template = (ControlTemplate)FindResource(ResourceText.aqa(1453148213));
        ApplyTemplate();
        actionButton = (Border)GetTemplateChild(ResourceText.aqa(1453151719));
        if (actionButton != null)
        {
            asyncTransform = transformFunc;
            actionButton.MouseLeftButtonUp += OnAsyncTransformClick;
        }

        actionImage = (Image)GetTemplateChild(ResourceText.aqa(1453148396));
        if (actionImage != null)
        {
            actionImage.Source = image;
            actionImage.ToolTip = toolTip;
        }

        hintBorder = GetTemplateChild(ResourceText.aqa(1453148375)) as Border;
        if (hintBorder != null)
        {
            hintBorder.ToolTip = Localizer.Localize(ResourceText.aqa(1453150601));
        }

        UpdateHintVisibility();
    }

    public void ConfigureDefaultIcon()
    {
        Template = (ControlTemplate)FindResource(ResourceText.aqa(1453148213));
        ApplyTemplate();
        actionButton = (Border)GetTemplateChild(ResourceText.aqa(1453151719));
        if (actionButton != null)
        {
            actionButton.MouseLeftButtonUp += OnClearClick;
        }

        actionImage = (Image)GetTemplateChild(ResourceText.aqa(1453148396));
        if (actionImage != null)
        {
            actionImage.Source = ImageLoader.Load(ResourceText.aqa(1453151743));
            actionImage.ToolTip = ResourceText.aqa(1453151743);
        }

        hintBorder = GetTemplateChild(ResourceText.aqa(1453148375)) as Border;
        if (hintBorder != null)
        {
            hintBorder.ToolTip = Localizer.Localize(ResourceText.aqa(1453150601));
        }

        // The clear icon starts disabled and then follows the text, so typing "a" enables it and
        // deleting that character disables it again.
        SetClearEnabled(false);
        TextChanged += OnTextChangedToggleClear;
    }

    /// <summary>
    /// Runs only while the action button exists and is enabled, so SetClearEnabled(false) blocks
    /// both F4 and click transforms. A null result leaves Text unchanged and raises no Transformed;
    /// otherwise Text is replaced, which fires TextChanged before Transformed.
    /// </summary>
    public async void TransformTextAsync()
    {
        if (actionButton != null && actionButton.IsEnabled)
        {
            if (transform != null)
            {
                string result = transform(Text);
                if (result != null)
                {
                    Text = result;
                    OnTransformed(EventArgs.Empty);
                }
            }
            else
            {
                if (asyncTransform != null)
                {
                    // Text is read when the call starts and written only after the task completes,
                    // so edits made while awaiting are replaced by a non-null result.
                    string asyncResult = await asyncTransform(Text);
                    if (asyncResult != null)
                    {
                        Text = asyncResult;
                        OnTransformed(EventArgs.Empty);
                    }
                }
            }
        }
    }

    public void SetClearEnabled(bool enabled)
    {
        if (actionButton != null && actionImage != null)
        {
            actionButton.IsEnabled = enabled;
            // A disabled icon is drawn at 30% opacity; if either part is missing, nothing changes.
            actionImage.Opacity = enabled ? 1.0 : 0.3;
        }
    }

    public void HideClearButton()
    {
        if (actionButton != null)
        {
            WpfUtil.SetVisibility(false, actionButton);
        }
    }

    public virtual void SetPlaceholderText(string text)
    {
        // Switches to a separate placeholder template; UpdatePlaceholder can be called later to
        // change only the text without replacing the template.
        Template = (ControlTemplate)FindResource(ResourceText.aqa(1453148294));
        UpdatePlaceholder(text);
    }
    public void UpdatePlaceholder(string text)
    {
        ApplyTemplate();
        placeholderText =
            (TextBlock)GetTemplateChild(ResourceText.aqa(1453148314));
        if (placeholderText != null)
        {
            placeholderText.Text = text;
        }

        UpdateHintVisibility();
    }
    private void UpdateHintVisibility()
    {
        if (hintBorder != null)
        {
            // The hint border follows the flag set through SetShowHint, not the text.
            WpfUtil.SetVisibility(GetShowHint(), hintBorder);
        }

        if (placeholderText != null)
        {
            // For example, an unfocused box holding only spaces shows the placeholder, while focus
            // anywhere inside the box or any non-space character hides it.
            WpfUtil.SetVisibility(
                !this.IsKeyboardFocusWithin && string.IsNullOrWhiteSpace(Text), placeholderText);
        }
    }

    public bool TryValidate(string message, bool allowEmpty, Action onInvalid, bool showMessage)
    {
        return ValidationHelper.ValidateTextBox(this, message, allowEmpty, onInvalid, showMessage);
    }

    public bool ValidateEmail(Action onInvalid)
    {
        // The address is trimmed before the check, so surrounding spaces do not fail it; on
        // failure the callback runs first, then focus returns here and an error dialog opens.
        if (HelperUtil.IsValidEmail(Text.Trim()) == false)
        {
            if (onInvalid != null)
            {
                onInvalid();
            }

            this.Focus();
            MessageDialogs.ShowError(ResourceText.aqa(1453148343), (DependencyObject)this);
            return false;
        }

        return true;
    }

    public void SetBorderBackground(Brush background)
    {
        this.ApplyTemplate();
        // Both border setters look up the same named Border in whatever template is current and do
        // nothing if it is absent.
        Border
            border =
                GetTemplateChild(ResourceText.aqa(1453154213)) as
                    Border;
        if (border != null)
        {
            border.Background = background;
        }
    }

    public void SetBorderRadius(double radius)
    {
        this.ApplyTemplate();
        Border
            border =
                GetTemplateChild(ResourceText.aqa(1453154213)) as
                    Border;
        if (border != null)
        {
            // The single value is applied to all four corners.
            border.CornerRadius = new CornerRadius(radius);
        }
    }
    private void OnTransformClick(object sender, MouseButtonEventArgs e)
    {
        TransformTextAsync();
        e.Handled = true;
    }

    private void OnAsyncTransformClick(object sender, MouseButtonEventArgs e)
    {
        TransformTextAsync();
        e.Handled = true;
    }

    private void OnClearClick(object sender, MouseButtonEventArgs e)
    {
        // Clearing fires TextChanged, which in turn disables the clear icon through
        // OnTextChangedToggleClear.
        Text = string.Empty;
        e.Handled = true;
    }

    void OnTextChangedToggleClear(object sender, TextChangedEventArgs e)
    {
        SetClearEnabled(!string.IsNullOrEmpty(Text));
    }

    public bool GetShowHint()
    {
        return showHint;
    }

    public void SetShowHint(bool value)
    {
        showHint = value;
        UpdateHintVisibility();
    }
    /// <summary>
    /// Defaults to false, so the hint border stays hidden until SetShowHint(true).
    /// </summary>
    private bool showHint;
    /// <summary>
    /// Holds the Transformed handlers; they are added and removed only through AddTransformed and
    /// RemoveTransformed.
    /// </summary>
    private EventHandler transformed;
    public void AddTransformed(EventHandler handler)
    {
        transformed += handler;
    }

    public void RemoveTransformed(EventHandler handler)
    {
        transformed -= handler;
    }

    protected virtual void OnTransformed(EventArgs e)
    {
        transformed?.Invoke(this, e);
    }
}
