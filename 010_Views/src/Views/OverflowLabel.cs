/*
 * Shows a text label on a backdrop whose brush comes from one of two theme resources chosen by a
 * highlight flag; the label hides when it no longer fits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Views
{
  /// <summary>
  /// Strip that shows a label, hidden when the label does not fit.
  /// </summary>
  internal sealed partial class OverflowLabel : UserControl
  {
    bool highlighted;

    public OverflowLabel()
    {
      InitializeComponent();
      SetHighlighted(false);
      SizeChanged += OnSizeChanged;
    }

    void OnSizeChanged(object sender, SizeChangedEventArgs args)
    {
      // The label is hidden once the new width is no longer larger than its own width; for
      // example, a 120-wide label hides at width 120.
      WpfUtil.SetVisibility(label.ActualWidth < args.NewSize.Width, label);
    }

    public string LabelText
    {
      get { return label.Text; }
      set { label.Text = value; }
    }

    public bool IsHighlighted()
    {
      return highlighted;
    }

    public void SetHighlighted(bool value)
    {
      highlighted = value;
      backdrop.Background =
        (Brush) FindResource(
          IsHighlighted() ? "Morph.GUI.Resx.Main.Window.Strip.Background" : "Morph.GUI.Resx.Main.Window.Strip.Background.NoHost");
    }
  }
}
