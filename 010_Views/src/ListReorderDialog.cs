/*
 * A generic modal dialog that shows items in a sortable list box and reports whether the user
 * changed them. The static Show method builds the dialog, assigns the items, group name and
 * selectors, then blocks on ShowDialog. The list box is filled only when the window's Loaded event
 * fires, so Items and GroupName must be set before the window is shown. The result comes from the
 * list box's modified flag, not from a dialog result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Views;

internal sealed partial class ListReorderDialog<T> : DialogWindowBase where T : class
{
    #region Constructor ===================================================================

    public ListReorderDialog()
    {
        var main = ControlFactory.CreateDockPanel(true, null, null);
        Content = main;

        // Buttons
        var pnlButtons = ControlFactory.CreateTextButton(ResourceStrings.ResolveString(548651664), 75, 24, new Thickness(10), null, HorizontalAlignment.Center, VerticalAlignment.Center, null);
        // As a cancel button it closes the modal window when clicked or when Escape is pressed.
        pnlButtons.IsCancel = true;
        // Docked to the bottom and added before the list, so it stays below the list.
        DockPanel.SetDock(pnlButtons, Dock.Bottom);
        main.Children.Add(pnlButtons);

        // Sortable list
        listBox = new SortableListBox<T>();
        // List box errors are passed to the base class's reporting.
        listBox.AddErrorRaised(new ErrorEventHandler((_, e) =>
        {
            DialogWindowBase.ReportError(e.GetException(), e.GetDetails());
        }));

        var containerListBox = ControlFactory.CreateBorder(listBox, ResourceStrings.ResolveString(548603395), ResourceStrings.ResolveString(548603512), null, new Thickness(10, 10, 10, 0), new CornerRadius(2), null);
        DockPanel.SetDock(containerListBox, Dock.Top);
        main.Children.Add(containerListBox);

        // Initialization
        Loaded += (_, _) => 
        { 
            // This runs on Loaded because Show sets GroupName and Items after the constructor has
            // finished; the display path is set first, then the items, then the panel is
            // refreshed.
            listBox.SetDisplayMemberPath(GroupName);
            listBox.SetItems(Items);
            listBox.RefreshPanel();
        };
    }
    #endregion

    #region Properties ===================================================================

    public IList<T>? Items { get; private set; }

    public string GroupName { get; private set; } = string.Empty;

    public string SearchText
    {
        get { return listBox.GetEmptyItemText(); }
        set { listBox.SetEmptyItemText(value); }
    }

    public Func<T, ImageSource> ImageSelector
    {
        get { return listBox.GetImageSelector(); }
        set { listBox.SetImageSelector(value); }
    }

    public Func<T, string> TextSelector
    {
        get { return listBox.GetToolTipSelector(); }
        set { listBox.SetToolTipSelector(value); }
    }
    #endregion

    #region Initialization ===================================================================
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // Window basic setting
        Width = 400;
        Height = 380;
        // The minimum equals the starting size, so the window can grow past 400 by 380 but never
        // shrink below it.
        MinWidth = Width;
        MinHeight = Height;
        ResizeMode = ResizeMode.CanResizeWithGrip;
        SizeToContent = SizeToContent.Manual;
        Background = (Brush)FindResource(ResourceStrings.ResolveString(548636952));
    }
    #endregion

    #region Public methods ===================================================================
    /// <summary>
    /// Reports the list box's modified flag, not a selection.
    /// </summary>
    public bool HasSelection()
    { 
        return listBox.GetIsModified();
    }

    public static bool Show(IList<T> itemsSource, string keyAttribute, string searchText, string windowTitle, Func<T, ImageSource> imageFunc, Func<T, string> textFunc, Window owner)
    {
        var dialog = new ListReorderDialog<T>();
        dialog.Items = itemsSource;
        dialog.GroupName = keyAttribute;
        dialog.ImageSelector = imageFunc;
        dialog.TextSelector = textFunc;
        dialog.Owner = owner;

        // A null or empty value leaves the list box's own text unchanged.
        if (!string.IsNullOrEmpty(searchText))
        { 
            dialog.SearchText = searchText;
        }

        if (!string.IsNullOrEmpty(windowTitle))
        { 
            dialog.Title = windowTitle;
        }

        dialog.ShowDialog();

        // Any dialog result set by the cancel button is ignored here.
        return dialog.HasSelection();
    }
    #endregion

    #region Private Members ===================================================================

    private readonly SortableListBox<T> listBox;

    #endregion
}
