/*
 * Modal dialog that asks for one optional decimal, with an optional minimum, maximum, step and
 * whether empty input is allowed, all passed to the value editor. PromptForValue builds and
 * configures it, shows it, and writes the entered value back only when the user accepts. The OK
 * button validates the value and closes the dialog only when validation passes.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views;

/// <summary>
/// Interaction logic for ValueDialog.xaml
/// </summary>
internal sealed partial class ValueDialog : DialogWindowBase
{
    #region Fields

    /// <summary>
    /// Keeps the prompt without the suffix that SetPrompt appends for display.
    /// </summary>
    private string _prompt = string.Empty;

    #endregion

    #region Properties

    public decimal? Value
    {
        get => ValueEditor.Value;
        set => ValueEditor.Value = value;
    }

    #endregion

    #region Constructors

    public ValueDialog()
    {
        InitializeComponent();
    }

    #endregion

    #region Overridden Methods

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        // Only the height follows the content, so the width stays as set elsewhere.
        UseLayoutRounding = false;
        SizeToContent = SizeToContent.Height;
    }

    protected override void OnActivated(EventArgs e)
    {
        // Each activation puts focus on the value editor so the user can type at once.
        ValueEditor.Focus();
        base.OnActivated(e);
    }

    #endregion

    #region Event Handling Methods

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        Accept();
    }

    #endregion

    #region Public Methods

    public string GetPrompt()
    {
        return _prompt;
    }

    public void SetPrompt(string prompt)
    {
        _prompt = prompt;
        // The shown text gets the resolved suffix unless it already ends with it, while GetPrompt
        // keeps returning the unsuffixed prompt.
        PromptText.Text = StringUtil.AppendIfNotEndsWith(_prompt, ResourceStrings.ResolveString(548610049), false);
    }

    public decimal? GetMinimum()
    {
        return ValueEditor.Minimum;
    }

    public void SetMinimum(decimal? minimum)
    {
        ValueEditor.Minimum = minimum;
    }

    public decimal? GetMaximum()
    {
        return ValueEditor.Maximum;
    }

    public void SetMaximum(decimal? maximum)
    {
        ValueEditor.Maximum = maximum;
    }

    public decimal GetIncrement()
    {
        return ValueEditor.GetStep();
    }

    public void SetIncrement(decimal increment)
    {
        ValueEditor.SetStep(increment);
    }

    /// <summary>
    /// Both accessors map to IsRequired, so the flag is passed through inverted.
    /// </summary>
    public bool IsEmptyAllowed()
    {
        return !ValueEditor.IsRequired;
    }

    public void SetEmptyAllowed(bool emptyAllowed)
    {
        ValueEditor.IsRequired = !emptyAllowed;
    }

    public static bool PromptForValue(ref decimal? value, string prompt, string title, decimal? minimum, decimal? maximum, bool emptyAllowed, decimal increment = 10, Window owner = null)
    {
        var dialog = new ValueDialog();
        dialog.SetPrompt(prompt);
        dialog.Owner = owner;
        dialog.Value = value;
        dialog.SetMinimum(minimum);
        dialog.SetMaximum(maximum);
        dialog.SetEmptyAllowed(emptyAllowed);
        dialog.SetIncrement(increment);
        // A null or empty title falls back to the application's product name.
        dialog.Title = !string.IsNullOrEmpty(title) ? title : AppUtil.GetApplicationProductName(null);

        // ShowDialog blocks until the dialog closes; the ref value is overwritten only on
        // acceptance, so on cancel the caller keeps its original value.
        var result = dialog.ShowDialog().Value;
        if (result)
        {
            value = dialog.Value;
        }

        return result;
    }

    #endregion

    #region Private Methods

    private void Accept()
    {
        // Validation receives the prompt; if it fails, DialogResult stays unset and the dialog
        // remains open.
        if (ValueEditor.Validate(GetPrompt(), null))
        {
            DialogResult = true;
        }
    }

    #endregion
}
