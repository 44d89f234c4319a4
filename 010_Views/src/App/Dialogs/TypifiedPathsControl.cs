/*
 * An editor for a list of typified paths shown in an items control, with each item rendered as a
 * TypifiedFilePathControl. When the generator finishes creating item containers, each path control
 * receives this control's parameter name, filter, dialog title, project path and metadata columns.
 * The add and remove buttons change the bound collection and then raise Changed and the
 * data-changed handlers. An edit inside a path only raises the data-changed handlers. The
 * validation methods walk the paths and stop at the first control that fails.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Dialogs
{
  /// <summary>
  /// Interaction logic for TypifiedPathsControl.xaml.
  /// </summary>
  internal sealed partial class TypifiedPathsControl : UserControl
  {
    /// <summary>
    /// Read only when containers are generated, so a later SetMetaDataset does not reach path
    /// controls that already exist; the same holds for the parameter name, filter, title and
    /// project path.
    /// </summary>
    private MetaDataset metaDataset;
    /// <summary>
    /// Raised on add, remove and path edits, while changed is raised only on add and remove.
    /// </summary>
    private EventHandler dataChanged;
    private EventHandler changed;
    private string newParameterName = "DataSetTargetPath";
    private string filter = "*.*";
    private string dialogTitle = "File shares";
    private string projectFilePath = string.Empty;
    /// <summary>
    /// Passed to each path control's Validate in ValidatePaths.
    /// </summary>
    private string rootPath = "KeySwimlaneDeployment";

    public TypifiedPathsControl()
    {
      this.InitializeComponent();
      this.typifiedItemsControl.ItemContainerGenerator.StatusChanged += new EventHandler(this.TypifiedItemsControl_StatusChanged);
      ((INotifyCollectionChanged) this.typifiedItemsControl.Items).CollectionChanged += (object sender, NotifyCollectionChangedEventArgs e) =>
      {
        // Only Add and Remove are forwarded; Reset, Replace and Move are ignored.
        if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
          this.OnItemsChanged();
      };
    }

    public MetaDataset GetMetaDataset()
    {
      return this.metaDataset;
    }

    public void SetMetaDataset(MetaDataset value)
    {
      this.metaDataset = value;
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

    public void SetProjectFilePath(string value)
    {
      this.projectFilePath = value;
    }

    private void TypifiedItemsControl_StatusChanged(object sender, EventArgs e)
    {
      // The generator reports several status changes; only the finished state guarantees every
      // container exists.
      if (this.typifiedItemsControl.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
        return;
      foreach (TypifiedPath path in this.typifiedItemsControl.Items)
      {
        TypifiedFilePathControl pathControl = WpfUtil.FindItemControl<TypifiedFilePathControl>(this.typifiedItemsControl, path, "filepath", true);
        if (pathControl != null)
        {
          pathControl.NewParameterName = this.NewParameterName;
          pathControl.Filter = this.Filter;
          pathControl.DialogTitle = this.DialogTitle;
          pathControl.ProjectFilePath = this.GetProjectFilePath();
          pathControl.GetColumnNamesFromMetaDataset(this.GetMetaDataset());
        }
      }
    }

    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
      // GetPaths casts ItemsSource, so SetPaths must already have supplied a collection before
      // either button is used.
      this.GetPaths().Add(new TypifiedPath(false));
      this.OnChanged(EventArgs.Empty);
      this.OnDataChanged(EventArgs.Empty);
    }

    private void RemoveButton_Click(object sender, RoutedEventArgs e)
    {
      // The path to remove is read from the clicked button's Tag, so each item's remove button
      // must carry its own TypifiedPath there.
      this.GetPaths().Remove((TypifiedPath) ((ImageButton) sender).Tag);
      this.OnChanged(EventArgs.Empty);
      this.OnDataChanged(EventArgs.Empty);
    }

    private void FilePath_Changed(object sender, EventArgs e)
    {
      this.OnDataChanged(EventArgs.Empty);
    }

    private void OnItemsChanged()
    {
    }

    public bool ValidatePaths()
    {
      foreach (TypifiedPath path in (Collection<TypifiedPath>) this.GetPaths())
      {
        TypifiedFilePathControl pathControl = WpfUtil.FindItemControl<TypifiedFilePathControl>(this.typifiedItemsControl, path, "filepath", false);
        // A path with no generated control is skipped and counts as valid; the first control that
        // fails ends the loop with false.
        if (pathControl != null && !pathControl.Validate(this.GetRootPath(), null))
          return false;
      }
      return true;
    }

    public bool ValidateRelativePaths()
    {
      foreach (TypifiedPath path in (Collection<TypifiedPath>) this.GetPaths())
      {
        TypifiedFilePathControl pathControl = WpfUtil.FindItemControl<TypifiedFilePathControl>(this.typifiedItemsControl, path, "filepath", false);
        if (pathControl != null && !pathControl.ValidateRelativePath())
          return false;
      }
      return true;
    }

    public TypifiedPathCollection GetPaths()
    {
      return (TypifiedPathCollection) this.typifiedItemsControl.ItemsSource;
    }

    public void SetPaths(TypifiedPathCollection value)
    {
      // Clearing to null first forces the containers to be regenerated even when the same
      // collection instance is passed again, which reapplies the per-control settings.
      this.typifiedItemsControl.ItemsSource = null;
      this.typifiedItemsControl.ItemsSource = value;
      this.OnItemsChanged();
    }

    public string GetRootPath()
    {
      return this.rootPath;
    }

    public void SetRootPath(string value)
    {
      this.rootPath = value;
    }

    public string PathText
    {
      get
      {
        return this.pathTextControl.Text;
      }
      set
      {
        this.pathTextControl.Text = value;
      }
    }

    public void AddDataChangedHandler(EventHandler handler)
    {
      // A lock-free subscribe that reads the delegate, combines the handler into it and swaps it
      // in with CompareExchange. If another thread replaced the delegate meanwhile, the returned
      // value differs from the one read, and the loop retries with that newer delegate.
      EventHandler current = this.dataChanged;
      EventHandler previous;
      do
      {
        previous = current;
        EventHandler combined = (EventHandler) Delegate.Combine(previous, handler);
        current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dataChanged, combined, previous);
      }
      while (current != previous);
    }

    public void RemoveDataChangedHandler(EventHandler handler)
    {
      // The same compare-and-swap loop, using Delegate.Remove; removing a handler that was never
      // added leaves the list unchanged.
      EventHandler current = this.dataChanged;
      EventHandler previous;
      do
      {
        previous = current;
        EventHandler remaining = (EventHandler) Delegate.Remove(previous, handler);
        current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dataChanged, remaining, previous);
      }
      while (current != previous);
    }

    /// <summary>
    /// The Changed accessors use the same retry loop as the data-changed handlers, on their own
    /// field.
    /// </summary>
    public event EventHandler Changed
    {
      add
      {
        EventHandler current = this.changed;
        EventHandler previous;
        do
        {
          previous = current;
          EventHandler combined = (EventHandler) Delegate.Combine(previous, value);
          current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, combined, previous);
        }
        while (current != previous);
      }
      remove
      {
        EventHandler current = this.changed;
        EventHandler previous;
        do
        {
          previous = current;
          EventHandler remaining = (EventHandler) Delegate.Remove(previous, value);
          current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, remaining, previous);
        }
        while (current != previous);
      }
    }

    protected void OnDataChanged(EventArgs e)
    {
      // With no subscribers the delegate is null and nothing is raised.
      this.dataChanged?.Invoke(this, e);
    }

    protected void OnChanged(EventArgs e)
    {
      this.changed?.Invoke(this, e);
    }
  }
}
