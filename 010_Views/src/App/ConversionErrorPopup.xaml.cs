using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace App
{
  /// <summary>
  /// A panel that displays an error message along with a button to copy the message to the
  /// clipboard.
  /// </summary>
  internal sealed class ErrorPanel : UserControl
  {
    /// <summary>
    /// The error this panel is describing
    /// </summary>
    private Error _error;

    /// <summary>
    /// Raised when the link to the transformation that caused the error is clicked
    /// </summary>
    private event EventHandler Changed;

    /// <summary>
    /// Raised after the linked transformation has been opened in the diagram
    /// </summary>
    private event EventHandler Retried;

    /// <summary>
    /// Leaves the control without content until BuildView is called.
    /// </summary>
    public ErrorPanel()
    {
      // Nothing here
    }

    public ErrorPanel(Error e, ErrorCancelStatus v)
    {
      BuildView(e, v);
    }

    public void BuildView(Error e, ErrorCancelStatus v)
    {
      // Stored so the pricing lambda and link handler read the error given here even when
      // BuildView is called again on the same panel.
      _error = e;

      // The border is the whole control, it gives it a rectangular border and a background
      var border = new Border
        {
          Background = (Brush)FindResource("ErrorBackgroundBrush"),
          BorderBrush = (Brush)FindResource("ErrorBorderBrush"),
          BorderThickness = new Thickness(1)
        };
      // BuildView replaces the whole content, so a second call rebuilds the panel rather than
      // adding to it.
      Content = border;

      // This grid will contain the error icon, message text block and copy button
      var g = new Grid { Margin = new Thickness(3) };
      g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Error icon
      g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Text block
      g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Copy error button
      g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Always exists - error text

      // Some errors, like LicenseError, give a user a way to resolve the error in the form of
      // controls at the bottom. The custom options user control goes into row 1 of the grid,
      // if it exists
      var haveCustomOptions = HaveCustomOptions(_error);
      if (haveCustomOptions)
      {
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // For custom options
      }

      // If the error was caused by a transformation that is in the current project, the
      // transformation will be linked, so that when the link is clicked the user is taken
      // to that transformation in the diagram
      var haveLinkedTransformation = v == ErrorCancelStatus.ConversionError && 
        e.SourceTransformation != null && 
        e.SourceTransformation.Parent.Tab.Project == Navigator.GetCurrentProject();
      if (haveLinkedTransformation)
      {
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // For the transformation location text
      }

      border.Child = g;

      // Error icon
      WpfUtil.AddToGrid(new Image { Source = Navigator.GetErrorIcon16(), Width=16, Height=16, Margin = new Thickness(5,7,5,5), VerticalAlignment = VerticalAlignment.Top }, g, 0, 0, 1, 1);

      // Error message text
      var textBlock = new TextBlock
        {
          TextWrapping = System.Windows.TextWrapping.Wrap,
          TextTrimming =  System.Windows.TextTrimming.CharacterEllipsis,
          Margin = new Thickness(5, 7, 5, 5),
          Text = e.Message,
          VerticalAlignment = VerticalAlignment.Top
        };
      if (v == ErrorCancelStatus.CloverReadError)
      {
        // Read errors are clipped to this height, and CharacterEllipsis trims whatever overflows
        // it.
        textBlock.MaxHeight = 45; // room for about 3 lines
      }
      WpfUtil.AddToGrid(textBlock, g, 1, 0, 1, 1);

      // Copy error button, spanning all rows on the right
      var copyErrorButton = new ImageButton 
      { 
        Image = Navigator.GetResourceImage("CopyTextIcon12x12.png"), 
        Width = 24, Height = 24, ImageWidth = 16, ImageHeight = 16, Padding = new Thickness(0), 
        Margin = new Thickness(5, 3, 0, 5),
        VerticalAlignment = VerticalAlignment.Top,
        ToolTip = Resources_Preview_Page.CopyToClipboardTooltip,
        Tag = e
      };
      copyErrorButton.Click += copyErrorButton_Click;
      // The button spans every row added so far, so this must run after the optional
      // custom-options and link rows are defined; adding rows later would leave them outside its
      // span.
      WpfUtil.AddToGrid(copyErrorButton, g, 2, 0, 1, g.RowDefinitions.Count);

      // The error has custom options that go on the bottom
      if (haveCustomOptions)
      {
        // For a licence error this is always true, since HaveMoreLicenses returns true exactly
        // when HaveCustomOptions does, so the pricing button below is reached only if that check
        // changes.
        if (v != ErrorCancelStatus.CloverReadError || HaveMoreLicenses(_error))
        {
          var cus = GetCustomOptions(_error);
          cus.Margin = new Thickness(5, 0, 5, 5);
          WpfUtil.AddToGrid(cus, g, 1, 1, 1, 1);
        }
        // Otherwise provide a "view pricing" button
        else
        {
          var b = new System.Windows.Controls.Button { Content = Resources_Preview_Page.ViewPricingButtonText, Width = 75, Height=24, Margin = new Thickness(5, 0, 5, 5), Template = (ControlTemplate)FindResource("Win7ButtonControlTemplate"), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
          b.Click += (s, e2) => LicenseHelper.ViewPricing(_error);
          WpfUtil.AddToGrid(b, g, 1, 1, 1, 1);
        }
      }

      // Create a link to the transformation that caused the error
      if (haveLinkedTransformation)
      {
        // Create a text block that says the transformation error occurred in
        var stackPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        // The link row is always the last row defined: row 1 when there are no custom options, row
        // 2 when there are. With 3 rows, Count - 1 gives 2.
        WpfUtil.AddToGrid(stackPanel, g, 1, g.RowDefinitions.Count - 1, 1, 1);
        var errorOccurredInText = new TextBlock { Margin = new Thickness(5, 0, 5, 5), Text = Resources_Preview_Page.ErrorOccurredInText };
        stackPanel.Children.Add(errorOccurredInText);

        // Create the link
        var link = new LinkTextBlock { LinkText = _error.Source, Margin = new Thickness(0, 0, 5, 5), Tag = _error.SourceTransformation };
        link.LinkClicked += link_LinkClicked;
        stackPanel.Children.Add(link);
      }
    }

    /// <summary>
    /// The diagram has a transformation named a certain name, clicking on it needs to open up
    /// that transformation in the diagram
    /// </summary>
    private void link_LinkClicked(object sender, RoutedEventArgs e)
    {
      var trans = (TransformationBase)((LinkTextBlock)sender).Tag;
      // Changed is raised before the diagram is opened, whether or not opening succeeds; Retried
      // follows only when the open call returns true.
      OnChanged(EventArgs.Empty);
      if (Navigator.GetDiagramView().OpenDiagramComponentWithNameInCurrentTab(trans))
      {
        OnRetried(EventArgs.Empty);
      }
    }

    /// <summary>
    /// Copies the error message
    /// </summary>
    void copyErrorButton_Click(object sender, RoutedEventArgs e)
    {
      Dialogs.CopyError(((Error)((ImageButton)sender).Tag).Message);
    }

    private bool HaveCustomOptions(Error e)
    {
      return e is LicenseError;
    }

    private System.Windows.Controls.UserControl GetCustomOptions(Error e)
    {
      if(e is LicenseError)
      {
        // Must stay in step with HaveCustomOptions; a null return here would fail when its Margin
        // is set in BuildView.
        return new LicenseErrorUserControl();
      }
      return null;
    }

    private bool HaveMoreLicenses(Error e)
    {
      return e is LicenseError;
    }

    /// <summary>
    /// The events are private, so subscribers attach and detach through these methods.
    /// </summary>
    public void AddChanged(EventHandler e)
    {
      Changed += e;
    }

    public void RemoveChanged(EventHandler e)
    {
      Changed -= e;
    }

    public void AddRetried(EventHandler e)
    {
      Retried += e;
    }

    public void RemoveRetried(EventHandler e)
    {
      Retried -= e;
    }

    protected void OnChanged(EventArgs e)
    {
      // Copying to a local keeps a handler removed on another thread from making the delegate null
      // between the check and the call.
      var handler = Changed;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    protected void OnRetried(EventArgs e)
    {
      // Same local copy as OnChanged, for the same reason.
      var handler = Retried;
      if (handler != null)
      {
        handler(this, e);
      }
    }
  }
}
