using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.Workflow.WorkArea;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Views;

internal abstract class WorkAreaPanelBase

    : UserControl, IDisposable, IShowPropertiesView
{
    private WorkAreaControl workArea;

    private EventHandler changed;

    protected WorkAreaPanelBase()
    {
    }

    public WorkAreaControl GetWorkArea() => workArea;

    public void SetWorkArea(WorkAreaControl value)
    {
        workArea = value;
    }

    /// <summary>
    /// Gets the side bar of the master view control
    /// </summary>
    public SidebarHost GetSideBar() => GetWorkArea().SideBar;

    /// <summary>
    /// Gets the report tab control where the reports live
    /// </summary>
    public ReportPagesView GetReportTabs() => GetWorkArea().ReportTabControl;

    /// <summary>
    /// Convenience method for retrieving the main window
    /// </summary>
    public Morph.MainWindow GetMainWindow() => GetWorkArea()?.AppControl?.MainWindow;

    /// <summary>
    /// Convenience method for retrieving the active project
    /// </summary>
    public Project GetProject() => GetWorkArea().Project;

    /// <summary>
    /// Convenience method for retrieving the active module
    /// </summary>
    public Module GetModule() => GetWorkArea().Module;

    /// <summary>
    /// Convenience method for retrieving the active project's file name or an empty string if null
    /// </summary>
    public string GetProjectFilePath() => GetProject() == null ? string.Empty : GetProject().FilePath;

    /// <summary>
    /// Gets the font size to use for rendering tables
    /// </summary>
    public FontSizeSetting GetTableFontSize() => GetWorkArea() == null ? FontSizeSetting.Small : GetWorkArea().TableFontSize;

    /// <summary>
    /// Allows the receiving control to indicate whether a selection change in the master list should take place
    /// </summary>
    public virtual bool? AllowSelectionChange(bool RequestForMoreInformation) => null;

    /// <summary>
    /// Called when changes made to the contents of this control should be checked and applied to the underlying data
    /// </summary>
    /// <returns>True if the apply was successful, False otherwise</returns>
    public virtual bool Apply() => true;

    /// <summary>
    /// Reverts the UI to its original state based on the associated designer
    /// </summary>
    public virtual void Revert(bool _)
    {
    }

    /// <summary>
    /// Refreshes the control
    /// </summary>
    public virtual void Refresh()
    {
    }

    /// <summary>
    /// Releases resources used by the instance
    /// </summary>
    public virtual void Dispose()
    {
    }

    /// <summary>
    /// Reconfigures the work area control for analysis mode
    /// </summary>
    public virtual void SwitchToAnalysisMode()
    {
    }

    /// <summary>
    /// Reconfigures the work area control from analysis mode
    /// </summary>
    public virtual void SwitchFromAnalysisMode()
    {
    }

    /// <summary>
    /// Sets the initial keyboard focus
    /// </summary>
    public virtual void SetInitialFocus()
    {
    }

    /// <summary>
    /// Gets whether a line at the bottom of the work area control is required (there's no
    /// easy way for external components to determine whether a line is actually necessary, so
    /// this property must be provided)
    /// </summary>
    public virtual bool HasLineAtBottom => false;

    /// <summary>
    /// Creates a dock panel and sets it as the control's content
    /// </summary>
    protected DockPanel CreateDockPanel()
    {
        // The first argument differs from AddDockPanel, which passes false for nested panels; this
        // one also replaces the control's whole content.
        var dockPanel = ControlFactory.CreateDockPanel(true, null, null);
        dockPanel.HorizontalAlignment = HorizontalAlignment.Stretch;

        Content = dockPanel;
        return dockPanel;
    }

    /// <summary>
    /// Creates a dock panel and adds it to a parent dock panel instance, docked at the top
    /// </summary>
    protected DockPanel AddDockPanel(DockPanel parent)
    {
        var dockPanel = ControlFactory.CreateDockPanel(false, null, null);

        // Docking at the top stacks nested panels in the order they are added.
        DockPanel.SetDock(dockPanel, Dock.Top);

        parent.Children.Add(dockPanel);
        return dockPanel;
    }

    /// <summary>
    /// Adds a header (a text-block) to the end of a specified dock-panel
    /// </summary>
    /// <param name="parent">DockPanel to receive the header</param>
    /// <param name="nettext">Text the be set for the header text-block</param>
    protected static TextBlock AddHeaderText(DockPanel parent, string nettext)
    {
        // Add a header
        var header = ControlFactory.CreateTextBlock(nettext, new Thickness(10, 10, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
        // Header text is fixed at 12 point bold, while AddText keeps the factory defaults with no
        // top margin.
        header.FontSize = 12;
        header.FontWeight = FontWeights.Bold;

        parent.Children.Add(header);
        // The dock is set after adding; DockPanel reads the attached property at layout, so the
        // order does not matter.
        DockPanel.SetDock(header, Dock.Top);
        return header;
    }

    /// <summary>
    /// Adds an info text-block to the end of a specified dock-panel
    /// </summary>
    /// <param name="parent">DockPanel to receive the info text-block</param>
    /// <param name="nettext">Text the be set for the info text-block</param>
    protected static TextBlock AddText(DockPanel parent, string nettext)
    {
        var header = ControlFactory.CreateTextBlock(nettext, new Thickness(10, 0, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);

        parent.Children.Add(header);
        DockPanel.SetDock(header, Dock.Top);
        return header;
    }

    protected static ScrollHost AddScrollableText(DockPanel parent, object property, bool addSeparator)
    {
        var properties = ControlFactory.CreateContentScroller(property, addSeparator, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);

        parent.Children.Add(properties);
        return properties;
    }

    protected static IconLabel AddIconButton(DockPanel parent, RoutedEventHandler eventHandler, Dock dock, string headerText)
    {
        var addElementGroupButton = ControlFactory.CreateImageTextButton(
            headerText,
            ResourceLoader.GetImage(ResourceStrings.ResolveString(548612876)),
            null,
            25,
            16,
            16,
            new Thickness(10, 10, 10, 0),
            null,
            HorizontalAlignment.Left,
            VerticalAlignment.Center,
            ResourceStrings.ResolveString(548643164),
            Orientation.Horizontal,
            null,
            eventHandler);

        // The caller chooses the dock side, unlike the text helpers, which always dock at the top.
        DockPanel.SetDock(addElementGroupButton, dock);
        parent.Children.Add(addElementGroupButton);
        return addElementGroupButton;
    }

    /// <summary>
    /// Subscribes a handler that is triggered when the underlying value has changed
    /// </summary>
    public void AddChangedHandler(EventHandler handler)
    {
        // Lock-free subscribe: a new combined delegate is built from a snapshot and stored only if
        // no other thread replaced the field meanwhile; otherwise the loop retries with the newer
        // value.
        EventHandler current = changed;
        EventHandler previous;
        do
        {
            previous = current;
            var combined = (EventHandler)Delegate.Combine(previous, handler);
            // CompareExchange returns the value it found, so equality with the snapshot means the
            // swap took effect.
            current = Interlocked.CompareExchange(ref changed, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Unsubscribes a handler from the value changed notification
    /// </summary>
    public void RemoveChangedHandler(EventHandler handler)
    {
        EventHandler current = changed;
        EventHandler previous;
        do
        {
            previous = current;
            // Delegate.Remove returns null once the last handler is gone, and removing an
            // unsubscribed handler leaves the list unchanged.
            var remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref changed, remaining, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Fires the value changed notification
    /// </summary>
    protected virtual void OnChanged()
    {
        // Reading the field once through the null-conditional operator means a handler removed on
        // another thread cannot leave a null delegate between the check and the call.
        changed?.Invoke(this, EventArgs.Empty);
    }

    protected string LocalizeText(string text)
    {
        return Localizer.Localize(this, text);
    }
}
