using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.Workflow;
using Morph.Workflow.Workspace;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// Dialog that shows a numbered series of images, each with an optional name and description.
/// </summary>
internal sealed class ValueEntryDialog : DialogWindowBase
{
    private int m_rowCount;
    private double m_dialogWidth;
    private double m_dialogHeight;
    private List<Tuple<int, string, string>> m_valueItems;
    private readonly ImageCarousel m_original_gui;
    protected Grid contentGrid;
    private string m_labelPrefix = string.Empty;

    public ValueEntryDialog()
        : base()
    {
        // Layout waits for Loaded because ShowModal and ShowModeless set the size, row count and
        // items after construction. Building the images in the constructor would see only the
        // default values.
        this.Loaded += delegate (object sender, RoutedEventArgs e)
        {
            // The image size is set before LayoutDialog adds the images.
            m_original_gui.SetImageSize(GetDialogWidth(), GetDialogHeight());
            LayoutDialog();
            // Modeless dialogs are tool windows, so only the modal variant gets a Close button.
            if (WindowStyle != WindowStyle.ToolWindow)
            {
                AddCloseDialogButton();
            }
            return;
        };

        contentGrid = new Grid();
        // Row 0 stretches to hold the carousel. AddCloseDialogButton later appends an auto-sized
        // row 1 below it.
        WpfUtil.AddGridRow(contentGrid, new GridLength(1, GridUnitType.Star));
        m_original_gui = new ImageCarousel { Margin = new Thickness(10) };
        WpfUtil.AddToGrid(m_original_gui, contentGrid, 0, 0, 1, 1);
        this.Content = contentGrid;
    }

    public string GetLabelPrefix()
    {
        return m_labelPrefix;
    }

    public void SetLabelPrefix(string value)
    {
        m_labelPrefix = value;
    }

    public int GetRowCount()
    {
        return m_rowCount;
    }

    public void SetRowCount(int value)
    {
        m_rowCount = value;
    }

    public double GetDialogWidth()
    {
        return m_dialogWidth;
    }

    public void SetDialogWidth(double value)
    {
        m_dialogWidth = value;
    }

    public double GetDialogHeight()
    {
        return m_dialogHeight;
    }

    public void SetDialogHeight(double value)
    {
        m_dialogHeight = value;
    }

    public List<Tuple<int, string, string>> GetValueItems()
    {
        return m_valueItems;
    }

    public void SetValueItems(List<Tuple<int, string, string>> value)
    {
        m_valueItems = value;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Escape closes the dialog.
        if (e.Key == Key.Escape)
        {
            Close();
        }

        base.OnPreviewKeyDown(e);
    }

    private void AddCloseDialogButton()
    {
        const double buttonWidth = 75;
        const double buttonHeight = 25;
        const double margin = 10;
        const double marginTop = 0;
        const double marginBottom = 10;
        WpfUtil.AddGridRow(contentGrid, GridLength.Auto);

        Button button = ControlFactory.CreateTextButton(LocalizeText("Close"), buttonWidth, buttonHeight, new Thickness(margin, marginTop, margin, marginBottom),
            null, HorizontalAlignment.Center, VerticalAlignment.Center, null);
        // IsDefault and IsCancel let both Enter and Escape activate the button.
        button.IsDefault = true;
        button.IsCancel = true;

        WpfUtil.AddToGrid(button, contentGrid, 0, 1, 1, 1);
    }

    /// <summary>
    /// Adds images for rows 1 to GetRowCount, inclusive. Each image resource is named prefix_row,
    /// so prefix "step" with 3 rows loads step_1, step_2 and step_3. A row count of zero or less
    /// adds nothing.
    /// </summary>
    private void LayoutDialog()
    {
        int currentRow = 1;
        while (currentRow <= GetRowCount())
        {
            string buttonName = string.Empty;
            string displayName = string.Empty;
            if (!CollectionUtil.IsListNullOrEmpty(GetValueItems()))
            {
                // SingleOrDefault throws if two tuples share the same row number. A row with no
                // tuple, or a null or empty list, gets an empty name and description.
                Tuple<int, string, string> selectedDescription = GetValueItems()
                    .SingleOrDefault(tuple => tuple.Item1 == currentRow);
                if (selectedDescription is object)
                {
                    buttonName = selectedDescription.Item2;
                    displayName = selectedDescription.Item3;
                }
            }

            m_original_gui.AddImage(ResourceLoader.GetImage($"{GetLabelPrefix()}_{currentRow}"), buttonName, displayName);
            currentRow++;
        }
    }

    /// <summary>
    /// Blocks until the dialog closes.
    /// </summary>
    public static void ShowModal(string title, string labelPrefix, int rowCount, double dialogWidth, double dialogHeight,
        List<Tuple<int, string, string>> valueItems, Window? owner)
    {
        var dialog = new ValueEntryDialog { Title = title };
        dialog.SetLabelPrefix(labelPrefix);
        dialog.SetRowCount(rowCount);
        dialog.SetDialogWidth(dialogWidth);
        dialog.SetDialogHeight(dialogHeight);
        dialog.SetValueItems(valueItems);
        dialog.Owner = owner;
        dialog.ShowDialog();
    }

    /// <summary>
    /// Returns at once without blocking other windows, and gives back the dialog so the caller can
    /// close it.
    /// </summary>
    public static ValueEntryDialog ShowModeless(string title, string labelPrefix, int rowCount, double dialogWidth,
        double dialogHeight, List<Tuple<int, string, string>> valueItems, Window? owner)
    {
        var dialog = new ValueEntryDialog { Title = title };
        dialog.SetLabelPrefix(labelPrefix);
        dialog.SetRowCount(rowCount);
        dialog.SetDialogWidth(dialogWidth);
        dialog.SetDialogHeight(dialogHeight);
        dialog.SetValueItems(valueItems);
        dialog.WindowStyle = WindowStyle.ToolWindow;
        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        dialog.BlocksInput = false;
        dialog.Owner = owner;
        dialog.Show();
        return dialog;
    }
}
