/*
 * A small help panel whose buttons open help, tutorial and community pages through the global
 * helpers. It exposes its hint text through a getter and setter, and it raises Changed when the
 * close button is clicked so that the host control can react.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views;

internal sealed partial class HelpLinksControl2 : UserControl
{
    public HelpLinksControl2()
    {
        InitializeComponent();
    }

    public event EventHandler Changed;

    private void OnClickHelpFormulae(object sender, RoutedEventArgs e)
    {
        Morph.Global.OpenDescribeExpressionsHelpPage();
    }

    private void OnClickLearnMorePivot(object sender, RoutedEventArgs e)
    {
        Morph.Global.OpenTutorials();
    }

    private void OnClickTutorials(object sender, RoutedEventArgs e)
    {
        Morph.Global.OpenCommunity();
    }

    private void OnClickClose(object sender, RoutedEventArgs e)
    {
        this.OnChanged(EventArgs.Empty);
    }

    public string GetHintText()
    {
        return this.HintText.Text;
    }

    public void SetHintText(string text)
    {
        this.HintText.Text = text;
    }

    protected void OnChanged(EventArgs e)
    {
        // The null-conditional invoke means that clicking close with no subscribers does nothing.
        this.Changed?.Invoke(this, e);
    }
}
