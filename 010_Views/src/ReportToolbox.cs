/*
 * Shows a side-bar list of buttons, one per placeable report object type, and turns a click or
 * drag on a button into a new object of that type. Each button keeps its Type in Tag. A click
 * places a new instance at a snapped random point in the selected designer, and a drag hands one
 * to WPF drag and drop. The header button creates a new document instead. Buttons exist only after
 * Refresh runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.PdfReporting;
using ReportImage = Morph.CSContracts.Reporting.ReportImage;
using Views;

#region Types
/// <summary>
/// Side bar panel offering the report objects that can be placed on a report page.
/// </summary>
internal sealed class ReportToolbox : MorphPdfReportObjectSelector
{
    #region Fields
    private readonly StackPanel ItemListPanel;
    #endregion
    #region Constructors
    public ReportToolbox()
    {
        var pnl = CreateDockPanel();
        // The icon button sits in its own docked panel inside the header, and its click goes
        // through OnCreateNew to ApplySelection.
        AddIconButton(AddDockPanel(pnl), new RoutedEventHandler(OnCreateNew), Dock.Left, ResourceStrings.ResolveString(548533951));
        AddHeaderText(pnl, ResourceStrings.ResolveString(548533930));

        this.ItemListPanel = ControlFactory.CreateStackPanel(
            Orientation.Vertical,
            new Thickness(10, 0, 10, 0),
            null,
            HorizontalAlignment.Stretch,
            VerticalAlignment.Stretch);

        AddScrollableText(pnl, ItemListPanel, true);
        Loaded += Window_Loaded;
    }
    #endregion
    #region Methods
    #region Public methods
    public override void Refresh()
    {
        // Each tuple holds a caption, the object type to create and an icon. The type becomes the
        // button's Tag, which the click and drag handlers read back.
        var btns = new List<Tuple<string, Type, ImageSource>>(3)
        {
            new(ResourceStrings.ResolveString(548641766), typeof(ReportTitle), PageLayoutHelper.GetImageByName(nameof(ReportTitle))),
            new(ResourceStrings.ResolveString(548533844), typeof(ReportText), PageLayoutHelper.GetImageByName(nameof(ReportText))),
            new(ResourceStrings.ResolveString(548656417), typeof(ReportImage), PageLayoutHelper.GetImageByName(nameof(ReportImage))),
        };

        // Clearing first lets Refresh run repeatedly without duplicating buttons.
        ItemListPanel.Children.Clear();
        foreach (var item in btns)
        {
            var btn = ControlFactory.CreateImageTextButton(
                item.Item1,
                item.Item3,
                null,
                null,
                24,
                24,
                new Thickness(10, 3, 5, 0),
                new Thickness(3),
                HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                null,
                Orientation.Horizontal,
                item.Item2,
                OnReportObjectClick);
            btn.AddDragMoved(OnReportObjectDragMoved);
            ItemListPanel.Children.Add(btn);
        }
    }

    public override void SetInitialFocus()
    {
        var children = ItemListPanel.Children.OfType<Button>();
        // Before Refresh has filled the panel there are no buttons, and focus is left unchanged.
        if (children.Any())
        {
            children.First().Focus();
        }
    }
    #endregion
    #region Private methods
    private void OnReportObjectClick(object sender, RoutedEventArgs e)
    {
        // Activator needs a public parameterless constructor on the tagged type, and each click
        // yields a new object.
        var obj = (ReportObject)Activator.CreateInstance((Type)((Button)sender).Tag);
        var pos = WindowHelper.GetRandomPosition(GetReportTabs().GetSelectedDesigner(), null);
        // Both coordinates are rounded to a multiple of 19 so that placed objects share a common
        // step.
        obj.Left = WindowHelper.RoundToMultiple(pos.X, 19);
        obj.Top = WindowHelper.RoundToMultiple(pos.Y, 19);
        GetReportTabs().PlaceReportObject(obj, null, true);
    }

    private void OnReportObjectDragMoved(object sender, MouseEventArgs e)
    {
        var button = (Button)sender;
        var obj = (ReportObject)Activator.CreateInstance((Type)button.Tag);
        // The object is stored under the ReportObject format, so a drop target must ask for
        // typeof(ReportObject). DoDragDrop blocks until the drop ends.
        var data = new DataObject(typeof(ReportObject), obj);
        DragDrop.DoDragDrop(button, data, DragDropEffects.Move);
    }

    private void OnCreateNew(object sender, RoutedEventArgs e)
    {
        ApplySelection();
    }

    protected void ApplySelection()
    {
        GetSideBar().CreateNewDocument(GetReportTabs().GetSelectedReport());
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        SetInitialFocus();
    }
    #endregion
    #endregion
}
#endregion
