/*
 * Edits a TypifiedPathCollection shown in an ItemsControl, with one TypifiedFilePathControl per
 * path. Settings held here (new parameter name, filter, dialog title, project file path and meta
 * dataset) are copied into each child control whenever the list finishes generating its item
 * containers. They therefore reach the children only if set before that happens. Adding or
 * removing a path through the buttons raises PathsChanged and then Changed, while an edit inside a
 * path raises only Changed. Handlers for both events are stored with a compare-and-swap loop.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Views;

internal sealed class TypifiedPathsControl : UserControl, System.Windows.Markup.IComponentConnector
{
    /// <summary>
    /// Passed to every child control on container generation, where GetColumnNamesFromMetaDataset
    /// reads it.
    /// </summary>
    private MetaDataset metaDataset;
    /// <summary>
    /// Backing delegate for handlers registered through AddChangedHandler and removed through
    /// RemoveChangedHandler.
    /// </summary>
    private EventHandler changed;
    private EventHandler pathsChanged;
    internal ItemsControl pathsList;
    internal IconLabel captionTextBox;
    private bool contentLoaded;
    /// <summary>
    /// Defaults come from resource strings and are pushed to each child control along with the
    /// other settings.
    /// </summary>
    private string newParameterName = ResourceStrings.ResolveString(548594084);
    private string filter = ResourceStrings.ResolveString(548575952);
    private string dialogTitle = ResourceStrings.ResolveString(548594004);
    private string projectFilePath = string.Empty;
    private string defaultFileName = ResourceStrings.ResolveString(548617303);
    
    public TypifiedPathsControl()
    {
        this.InitializeComponent();
        // Generation completes after SetPaths and after each added path, and each time the
        // settings are copied into the current children.
        this.pathsList.ItemContainerGenerator.StatusChanged += this.OnContainerStatusChanged;

        ((INotifyCollectionChanged) pathsList.Items).CollectionChanged += (b, d) =>
        {
            // Only additions and removals are forwarded; other actions such as Reset are ignored.
            if (d.Action == NotifyCollectionChangedAction.Add || d.Action == NotifyCollectionChangedAction.Remove)
            {
                this.OnItemsChanged();
            }
        };
    }
    public MetaDataset GetMetaDataset()
    {
        return this.metaDataset;
    }
    
    public void SetMetaDataset(MetaDataset b)
    {
        this.metaDataset = b;
    }

    public string NewParameterName
    {
        get
        {
            return this.newParameterName;
        }
        set
        {
            this.newParameterName = value;
        }
    }
    
    public string Filter
    {
        get
        {
            return this.filter;
        }
        set
        {
            this.filter = value;
        }
    }
    
    public string DialogTitle
    {
        get
        {
            return this.dialogTitle;
        }
        set
        {
            this.dialogTitle = value;
        }
    }
    
    public string GetProjectFilePath()
    {
        return this.projectFilePath;
    }
    
    public void SetProjectFilePath(string b)
    {
        this.projectFilePath = b;
    }

    private void OnContainerStatusChanged(object b, EventArgs d)
    {
        // Acts only once generation has completed, so every item has its container before the
        // lookup.
        if (pathsList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
        {
            foreach (TypifiedPath item in this.pathsList.Items)
            {
	            // Locates the TypifiedFilePathControl inside this item's container; items where
	            // none is found are skipped.
	            var typifiedFilePathControl = Morph.Wpf.Common.Utils.WpfUtil.FindItemControl<TypifiedFilePathControl>(this.pathsList, item, ResourceStrings.ResolveString(548643059), true);

                if (typifiedFilePathControl != null)
                {
                    typifiedFilePathControl.NewParameterName = this.NewParameterName;
                    typifiedFilePathControl.Filter = this.Filter;
                    typifiedFilePathControl.DialogTitle = this.DialogTitle;
                    typifiedFilePathControl.ProjectFilePath = this.GetProjectFilePath();
                    typifiedFilePathControl.GetColumnNamesFromMetaDataset(this.GetMetaDataset());
                }
            }
        }
    }

    private void OnAddPathClick(object b, RoutedEventArgs d)
    {
        // Requires SetPaths to have been called first, since GetPaths returns null before that.
        // The path is added to the bound collection itself, and PathsChanged is raised before
        // Changed.
        this.GetPaths().Add(new TypifiedPath(false));
        this.RaisePathsChanged(EventArgs.Empty);
        this.RaiseChanged(EventArgs.Empty);
    }
    
    private void OnRemovePathClick(object b, RoutedEventArgs d)
    {
        ImageButton imageButton = (ImageButton)b;
        // Each remove button's Tag must hold its TypifiedPath; the cast throws if it holds
        // anything else.
        this.GetPaths().Remove((TypifiedPath)imageButton.Tag);
        this.RaisePathsChanged(EventArgs.Empty);
        this.RaiseChanged(EventArgs.Empty);
    }

    private void OnPathChanged(object b, EventArgs d)
    {
        // Relays edits made inside a single path as Changed only, leaving PathsChanged for adds
        // and removes.
        this.RaiseChanged(EventArgs.Empty);
    }
    private void OnItemsChanged()
    {
    }
    public TypifiedPathCollection GetPaths()
    {
        // Returns null until SetPaths is called; the cast throws if ItemsSource was set to another
        // type.
        return (TypifiedPathCollection)this.pathsList.ItemsSource;
    }
    
    public void SetPaths(TypifiedPathCollection b)
    {
        // Clearing ItemsSource first forces the containers to be rebuilt even when the same
        // collection is passed again, so the settings are pushed once more.
        this.pathsList.ItemsSource = null;
        this.pathsList.ItemsSource = b;
        this.OnItemsChanged();
    }

    public string GetDefaultFileName()
    {
        return this.defaultFileName;
    }
    
    public void SetDefaultFileName(string b)
    {
        this.defaultFileName = b;
    }

    public string Caption
    {
        get
        {
            // The caption lives only in the label's text; nothing else keeps a copy.
            return this.captionTextBox.Text;
        }
        set
        {
            this.captionTextBox.Text = value;
        }
    }

    public void AddChangedHandler(EventHandler b)
    {
        // Lock-free add: read the current delegate, combine it with b, and store the result only
        // if the field still holds the value that was read. If another thread changed the field in
        // between, CompareExchange returns the newer value and the loop retries with it.
        EventHandler eventHandler = this.changed;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, b);
            eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    public void RemoveChangedHandler(EventHandler b)
    {
        // Same loop as AddChangedHandler, but removing; removing a handler that was never added
        // leaves the delegate unchanged.
        EventHandler eventHandler = this.changed;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, b);
            eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    public event EventHandler PathsChanged
    {
        add
        {
            // PathsChanged uses the same compare-and-swap loop as the Changed handlers, through
            // the event's own accessors.
            EventHandler eventHandler = this.pathsChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.pathsChanged, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler eventHandler = this.pathsChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.pathsChanged, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }
    }

    protected void RaiseChanged(EventArgs b)
    {
        // The delegate field is read once, so with no handlers this does nothing.
        changed?.Invoke(this, b);
    }

    protected void RaisePathsChanged(EventArgs b)
    {
        pathsChanged?.Invoke(this, b);
    }

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    public void InitializeComponent()
    {
        if (this.contentLoaded)
        {
            return;
        }

        this.contentLoaded = true;
        Uri b = new Uri(ResourceStrings.ResolveString(548593984), UriKind.Relative);
        Application.LoadComponent(this, b);
    }

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    internal Delegate CreateEventDelegate(Type b, string d)
    {
        return Delegate.CreateDelegate(b, this, d);
    }

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    void global::System.Windows.Markup.IComponentConnector.Connect(int b, object d)
    {
        switch (b)
        {
            case 1:
                // Connection ids 1 and 2 attach the path list and the caption label; any other id
                // only marks the content as loaded.
                this.pathsList = (ItemsControl) d;
                break;
            case 2:
                this.captionTextBox = (IconLabel) d;
                break;
            default:
                this.contentLoaded = true;
                break;
        }
    }
}
