/*
 * A banner control with a message, an optional image and a details panel, whose background
 * switches between two resource brushes as IsActive changes.
 */
using System.Windows.Markup;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App;

internal sealed partial class StatusBanner : UserControl, IComponentConnector
{
    private bool isActive;
    public StatusBanner()
    {
        InitializeComponent();
        // Starting inactive also assigns the initial background brush.
        IsActive = false;
        SizeChanged += OnSizeChanged;
    }

    /// <summary>
    /// The details panel shows only while its own width is less than the banner's new width.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        WpfUtil.SetVisibility(
            DetailsPanel.ActualWidth < e.NewSize.Width, DetailsPanel);
    }

    public string GetMessage()
    {
        return MessageText.Text;
    }

    public void SetMessage(string message)
    {
        MessageText.Text = message;
    }

    public ImageSource Image
    {
        get { return StatusImage.Source; }
        set
        {
            StatusImage.Source = value;
            // The image is shown only while its source is non-null.
            WpfUtil.SetVisibility(StatusImage.Source != null, StatusImage);
        }
    }

    public bool IsActive
    {
        get { return isActive; }
        set
        {
            isActive = value;
            Background =
                (Brush)
                    FindResource(IsActive ? ResourceText.aqa(1453151801) : ResourceText.aqa(1453151781));
        }
    }
}
