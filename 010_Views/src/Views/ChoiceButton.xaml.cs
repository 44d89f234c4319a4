/*
 * A toggle button whose checked state follows a context menu that opens to its right. Checking
 * opens the menu, and unchecking closes it. If the open does not happen, OnChecked unchecks the
 * button again. When the menu closes while the pointer is not over the button, ContextMenu_Closed
 * unchecks it. Handlers added through AddClosingHandler run before each open and can cancel it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Views;

/// <summary>
/// Interaction logic for ChoiceButton.xaml
/// </summary>
internal sealed partial class ChoiceButton : ToggleButton
{
    ContextMenu cm;
    CancelEventHandler _closing;

    public ChoiceButton()
    {
        InitializeComponent();
        // Ensures cm is set and subscribed from construction on.
        SetContextMenu(new());
    }

    #region Properties

    public System.Windows.Media.ImageSource Image { get => imgImage.Source; set => imgImage.Source = value; }

    public string Title { get => titleText.Text; set => titleText.Text = value; }

    public string Description { get => descriptionText.Text; set => descriptionText.Text = value; }

    #endregion

    #region Methods

    void FormChoice_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // A disabled button dims its image to 0.3, and the arrow follows the image's opacity.
        imgImage.Opacity = IsEnabled ? 1.0 : 0.3;
        titleText.Foreground = IsEnabled ? (System.Windows.Media.Brush)FindResource(ResourceStrings.ResolveString(548664223)) : (System.Windows.Media.Brush)FindResource(ResourceStrings.ResolveString(548637001));
        descriptionText.Foreground = titleText.Foreground;
        arrowPath.Opacity = imgImage.Opacity;
    }

    void ContextMenu_Closed(object sender, EventArgs e)
    {
        // The button stays checked when the pointer is over the button itself or any visual inside
        // it.
        if (this != Mouse.DirectlyOver && !(Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
        {
            IsChecked = false;
        }
    }

    protected override void OnChecked(RoutedEventArgs e)
    {
        OpenMenu();
        base.OnChecked(e);
        // A cancelled opening leaves no menu open, so the button is unchecked again.
        if (cm == null || !cm.IsOpen)
        {
            IsChecked = false;
        }
    }

    protected override void OnUnchecked(RoutedEventArgs e)
    {
        HideMenu();
        base.OnUnchecked(e);
    }

    public void OpenMenu()
    {
        // The menu only opens when it is not already open, so the closing handlers do not run for
        // a menu that is already showing.
        if (cm != null && cm.IsOpen == false)
        {
            // Closing handlers can cancel the opening; the menu then stays closed (OnChecked then
            // unchecks the button).
            CancelEventArgs args = new();
            OnClosing(args);
            if (args.Cancel)
            {
                return;
            }
            cm.PlacementTarget = this;
            cm.Placement = PlacementMode.Right;
            cm.IsOpen = true;
        }
    }

    void HideMenu()
    {
        if (cm != null && cm.IsOpen == true)
        {
            cm.IsOpen = false;
        }
    }

    public ContextMenu GetContextMenu()
    {
        return cm;
    }

    /// <summary>
    /// A null value throws when Closed is subscribed, so callers must pass a menu.
    /// </summary>
    public void SetContextMenu(ContextMenu value)
    {
        cm = value;
        cm.Closed += ContextMenu_Closed;
    }

    public void AddClosingHandler(CancelEventHandler handler)
    {
        // Standard delegate combination applies: adding one handler twice makes it run twice, and
        // each removal takes away one occurrence.
        _closing += handler;
    }

    public void RemoveClosingHandler(CancelEventHandler handler)
    {
        _closing -= handler;
    }

    void OnClosing(CancelEventArgs e)
    {
        _closing?.Invoke(this, e);
    }

    #endregion
}
