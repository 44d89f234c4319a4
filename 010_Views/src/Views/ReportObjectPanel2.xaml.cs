/*
 * Hosts one ReportObjectEditor, shows its preview image, title and help text, and sizes the host
 * to the editor's desired height, capped at the space left beside the content grid, header and
 * footer. The height is refitted on load, on resize, when a part is set or refreshed, and when the
 * part reports a property change. A part's Cancelled event only refreshes the preview.
 */
using System;
using System.Windows;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed partial class ReportObjectPanel2 : WorkAreaPanelBase
{
    public ReportObjectPanel2()
    {
        this.InitializeComponent();
        this.Loaded +=
            OnLoaded;
        this.SizeChanged +=
            OnSizeChanged;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.UpdateContentHeight();
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        this.UpdateContentHeight();
    }

    private void ReportPart_Cancelled(object sender, EventArgs e)
    {
        this.RefreshPreview();
    }

    public ReportObjectEditor GetReportPart()
    {
        return this.ContentHost.Content as ReportObjectEditor;
    }

    public void SetReportPart(ReportObjectEditor part)
    {
        // Unhooks the outgoing part first, so it can no longer refresh this panel's preview.
        if (this.GetReportPart() != null)
        {
            this.GetReportPart().RemoveCancelled(ReportPart_Cancelled);
        }

        this.ContentHost.Content = part;
        // A null part empties the host but leaves the previous preview image and texts in place.
        if (part != null)
        {
            // The host is given to the part before its properties are refreshed and its height is
            // measured.
            part.SetHost(this);
            this.RefreshPreview();
            part.RefreshProperties();
            this.GetReportPart().AddCancelled(ReportPart_Cancelled);
            this.UpdateContentHeight();
        }
    }

    public void UpdateContentHeight()
    {
        // Before the first layout ActualHeight is 0, so nothing is sized until the panel has a
        // height and a part.
        if (this.ActualHeight > 0.0 && this.GetReportPart() != null)
        {
            // For example, a panel 600 high with a grid of 200, a header of 50 and a footer of 40
            // leaves 310.
            var availableHeight = this.ActualHeight -
                      (WpfUtil.ActualHeightWithMargins(this.ContentGrid) + WpfUtil.ActualHeightWithMargins(this.HeaderBox) +
                       WpfUtil.ActualHeightWithMargins(this.FooterBox));
            // Forces a layout pass so that DesiredSize matches the part's current controls.
            this.GetReportPart().UpdateLayout();
            // The desired height plus 10 is capped: a desired 400 gives 410, which is cut to 310;
            // a desired 100 gives 110.
            var contentHeight = this.GetReportPart().DesiredSize.Height + 10.0;
            if (availableHeight < 0.0)
            {
                availableHeight = 0.0;
            }

            if (contentHeight > availableHeight)
            {
                contentHeight = availableHeight;
            }

            this.ContentHost.Height = contentHeight;
        }
    }

    /// <summary>
    /// Called by a hosted part after a property change that shows or hides some of its controls (the image part
    /// swaps its preview and its "no image" text): the part's height is fitted again.
    /// </summary>
    public void HandlePropertyChanged()
    {
        this.UpdateContentHeight();
    }

    private void PageButton_Click(object sender, RoutedEventArgs e)
    {
        this.ShowReportPage();
    }

    private void TabsButton_Click(object sender, RoutedEventArgs e)
    {
        this.GetReportTabs().ShowReportOverview();
    }

    public override void Refresh()
    {
        if (this.GetReportPart() != null)
        {
            this.GetReportPart().RefreshProperties();
            this.UpdateContentHeight();
        }
    }

    public void RefreshPreview()
    {
        if (this.GetReportPart() != null)
        {
            this.PreviewImage.Source = this.GetReportPart().Image;
            this.TitleText.Text = this.GetReportPart().Title;
            this.MiniHelpText.Text = this.GetReportPart().MiniHelp;
        }
        else
        {
            this.PreviewImage.Source = null;
            this.TitleText.Text = string.Empty;
            this.MiniHelpText.Text = string.Empty;
        }
    }

    private void ShowReportPage()
    {
        if (this.GetReportPart() != null && this.GetSideBar().alhy(false) != false)
        {
            this.GetSideBar().alhi(null);
            this.GetSideBar().alht(this.GetReportPart().ReportObject.Page);
        }
    }
}
