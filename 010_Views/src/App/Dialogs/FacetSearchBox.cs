/*
 * A search input bound to a FacetItemSource view model. When exactly one column is selected it
 * shows a text box holding the current search text. With several columns it instead shows a label
 * counting them, and with none it shows neither. Pressing Return or clicking Add raises Submitted
 * with the trimmed text. SetViewModel must run before Refresh, which reads the view model on every
 * line.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Dialogs;

internal sealed partial class FacetSearchBox : UserControl
{
    public FacetSearchBox()
    {
        this.InitializeComponent();
    }

    public void Refresh()
    {
        // With one column the box shows the model's search text. Otherwise it is cleared, and
        // UpdateInputVisibility then hides it.
        this.InputBox.Text = this.GetViewModel().GetColumns().Count == 1 ? this.GetViewModel().GetSearchText() : string.Empty;
        this.CountPanel.Refresh();
        if (this.GetViewModel().GetColumns().Count > 1)
        {
            this.CountLabel.Text = String.Format("Selected {0} columns", (object)this.GetViewModel().GetColumns().Count);
        }
        this.UpdateInputVisibility();
    }

    private void OnInputKeyDown(object b, KeyEventArgs d)
    {
        // Only the Return key submits; every other key passes through untouched.
        if (d.Key != Key.Return)
        {
            return;
        }
        this.RaiseSubmitted(this.InputBox.Text.Trim());
        // Marking the key handled stops Return from being processed further after the submit.
        d.Handled = true;
    }

    private void OnAddClick(object b, RoutedEventArgs d)
    {
        this.RaiseSubmitted(this.InputBox.Text.Trim());
    }

    private void UpdateInputVisibility()
    {
        WpfUtil.SetVisibility(this.GetViewModel().GetColumns().Count == 1, this.InputBox);
        WpfUtil.SetVisibility(this.GetViewModel().GetColumns().Count > 1, this.CountLabel);
    }

    private FacetItemSource itemSource;

    public FacetItemSource GetViewModel()
    {
        return this.itemSource;
    }

    public void SetViewModel(FacetItemSource b)
    {
        this.itemSource = b;
        // The count panel shares the same source, so Refresh updates both from one model.
        this.CountPanel.SetItemSource(b);
    }

    /// <summary>
    /// Raised when the user submits the text of the input box.
    /// </summary>
    public event StringEventHandler Submitted;

    /// <summary>
    /// Raises the <see cref="Submitted" /> event.
    /// </summary>
    /// <param name="b">An <see cref="T:Morph.CSContracts.StringEventArgs" /> that contains the event data.</param>
    protected void RaiseSubmitted(StringEventArgs b)
    {
        this.Submitted?.Invoke(this, b);
    }

    protected void RaiseSubmitted(string b)
    {
        RaiseSubmitted(new StringEventArgs(b));
    }
}
