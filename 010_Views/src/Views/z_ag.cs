/*
 * Holds four WPF view classes. ColumnItemsPanel lays a list of column descriptors out as
 * equal-width grid columns and can refresh them. DataGridColumnDropTarget decides whether dragged
 * column data may be dropped, rejecting names already listed in the Rows of ghr().
 * FileTransferDialog is opened through OpenDialog with source, item lists and target, starts its
 * transfer on load, and switches which panels are visible from the exh() and exi() flags.
 * OneDriveRenameFolderEditor loads a rename-folder command into its editors, reports each
 * differing value as a change, and writes the edited values back in Apply.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.SelectQuery;

using az = Morph.Wpf.Common.Utils;

#nullable disable
namespace Views
{
  /// <summary>
  /// A grid that holds one ColumnItemControl per descriptor, each in its own column of row 0.
  /// </summary>
  internal sealed class ColumnItemsPanel : Grid
  {
    /// <summary>
    /// Stays null until LoadColumns runs, and BuildColumns reads its Count.
    /// </summary>
    private List<ColumnDescriptor> columns;

    public ColumnItemsPanel()
    {
      this.Background = (Brush) this.FindResource((object) LocalizedText.htr(-1438958880));
    }

    public List<ColumnDescriptor> GetColumnItems()
    {
      return this.columns;
    }

    private void SetColumnItems(List<ColumnDescriptor> value)
    {
      this.columns = value;
    }

    /// <summary>
    /// The only way to set the list; it rebuilds the grid straight away, so every call replaces the
    /// previous layout.
    /// </summary>
    public void LoadColumns(List<ColumnDescriptor> value)
    {
      this.SetColumnItems(value);
      this.BuildColumns();
    }

    /// <summary>
    /// Calls aklq on each ColumnItemControl child and leaves the column layout as it is.
    /// </summary>
    public void RefreshColumnContents()
    {
      foreach (UIElement uiElement in this.Children.OfType<ColumnItemControl>())
        ((ColumnItemControl) uiElement).aklq();
    }

    /// <summary>
    /// Clearing both Children and ColumnDefinitions first keeps repeated loads from adding to the
    /// earlier columns.
    /// </summary>
    private void BuildColumns()
    {
      this.Children.Clear();
      this.ColumnDefinitions.Clear();
      for (int index = 0; index <= this.GetColumnItems().Count - 1; ++index)
      {
        ColumnItemControl element = new ColumnItemControl(this.GetColumnItems()[index]);
        // Each column is given one star, so the width is shared equally: three descriptors give
        // each column a third.
        az.WpfUtil.AddGridColumn((Grid) this, new GridLength?(new GridLength(1.0, GridUnitType.Star)), new double?());
        // Count - 1 is the column just added, so control i goes into column i, row 0, spanning one
        // cell.
        az.WpfUtil.AddToGrid((UIElement) element, (Grid) this, this.ColumnDefinitions.Count - 1, 0, 1, 1);
      }
    }
  }
}

namespace Views
{
  internal sealed class DataGridColumnDropTarget : DropTargetBase
  {
    public DataGridColumnDropTarget()
    {
    }

    /// <summary>
    /// Returns None to refuse a drop and Copy to accept it; a type matched by no branch, null
    /// included, falls through to Copy.
    /// </summary>
    protected override DragDropEffects GetDropEffect(object data)
    {
      List<Morph.Controls.DataGrid.DataGridColumn> objList = data as List<Morph.Controls.DataGrid.DataGridColumn>;
      if (objList != null)
      {
        // A list is refused when ocp rejects it, and also when any single column name is already
        // in Rows. For example, dragging [A, B] while Rows holds B gives None.
        if (!this.ocp((IEnumerable<Morph.Controls.DataGrid.DataGridColumn>) objList))
          return DragDropEffects.None;
        if (objList.Any<Morph.Controls.DataGrid.DataGridColumn>(new Func<Morph.Controls.DataGrid.DataGridColumn, bool>(this.IsAlreadyInRows)))
          return DragDropEffects.None;
      }
      else if (data is NamedColumn namedColumn)
      {
        if (this.ghr().Rows.Contains(namedColumn.ColumnName))
          return DragDropEffects.None;
      }
      else if (data is CrossTableColumnInfo columnInfo && columnInfo.gia() != QueryColumnReferenceType.None && this.ghr().Rows.Contains(columnInfo.ColumnName))
        return DragDropEffects.None;
      return DragDropEffects.Copy;
    }

    /// <summary>
    /// Predicate for the Any check above.
    /// </summary>
    private bool IsAlreadyInRows(Morph.Controls.DataGrid.DataGridColumn column)
    {
      return this.ghr().Rows.Contains(column.Name);
    }

    private bool ContainsColumnName(Morph.Controls.DataGrid.DataGridColumn column)
    {
      return this.ghr().Rows.Contains(column.Name);
    }
  }
}

namespace Views
{
  internal sealed partial class FileTransferDialog : TransferDialogBase
  {
    private List<string> itemPaths = new List<string>();
    private List<string> itemNames = new List<string>();
    /// <summary>
    /// Read by StartTransfer and PopulateView, so it must be set before the window loads.
    /// </summary>
    private ILocation targetLocation;

    public FileTransferDialog()
    {
      this.InitializeComponent();
      // Entries are read back as OnCopiedFileExists by casting SelectedIndex, so their order has
      // to match the enum's values.
      this.conflictOptionList.antz<OnCopiedFileExists>(null);
      this.pathTextBox.tir(new Thickness?(), false);
    }

    public ILocation GetTargetLocation()
    {
      return this.targetLocation;
    }

    public void SetTargetLocation(ILocation location)
    {
      this.targetLocation = location;
    }

    public List<string> GetItemPaths()
    {
      return this.itemPaths;
    }

    public void SetItemPaths(List<string> paths)
    {
      this.itemPaths = paths;
    }

    public List<string> GetItemNames()
    {
      return this.itemNames;
    }

    public void SetItemNames(List<string> names)
    {
      this.itemNames = names;
    }

    /// <summary>
    /// With more than one name the status shows a quantity string and no item. Otherwise it shows
    /// the first name, so it expects at least one; an empty list fails on index 0.
    /// </summary>
    protected override void PopulateView()
    {
      this.sourceView.aizg(this.Location);
      this.statusView.aeli(LocalizedText.htr(-1439102128), 7);
      if (this.GetItemNames().Count > 1)
        this.statusView.aelk(LocalizedText.htr(-1439062523) + ContractsUtil.QuantityString(this.GetItemNames().Count, LocalizedText.htr(-1438948425)), string.Empty);
      else
        this.statusView.aelk(LocalizedText.htr(-1438957264), this.GetItemNames()[0]);
      this.targetView.aizg(this.GetTargetLocation());
      this.UpdateVisibility();
    }

    /// <summary>
    /// The flags select among three layouts. With exi() set, only the path box and retry button
    /// show. With exh() set alone, the error grid replaces the target, conflict and summary views.
    /// With neither set, the normal views show.
    /// </summary>
    protected override void UpdateVisibility()
    {
      az.WpfUtil.SetVisibility(!this.exh() && !this.exi(), (UIElement) this.targetView, (UIElement) this.conflictGrid);
      az.WpfUtil.SetVisibility(!this.exh() && !this.exi(), this.summaryView);
      az.WpfUtil.SetVisibility(this.exh() && !this.exi(), this.errorGrid);
      az.WpfUtil.SetVisibility(this.exi(), this.pathTextBox, this.retryButton);
      az.WpfUtil.SetVisibility(!this.exi(), this.sourceView, this.statusView);
      this.exl(this.cancelButton);
    }

    /// <summary>
    /// Visibility is refreshed after the text changes, since the path box belongs to the exi()
    /// layout.
    /// </summary>
    protected override void SetPathText(string path)
    {
      this.pathTextBox.Text = path;
      this.UpdateVisibility();
    }

    protected override void ShowStatusMessage(string message)
    {
      this.statusView.aelk(message, string.Empty);
    }

    /// <summary>
    /// The task view stays visible only while adnq() holds after adnn has taken the task.
    /// </summary>
    protected override void ShowTask(FileTask task)
    {
      this.taskView.adnn(task);
      az.WpfUtil.SetVisibility(this.taskView.adnq(), (UIElement) this.taskView);
    }

    protected override void ShowProgress(IFileTaskProgress progress)
    {
      this.ShowProgress(this.progressView, progress);
    }

    /// <summary>
    /// The transfer begins when the window has loaded, not in the constructor, so the properties
    /// set by OpenDialog are in place.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.StartTransfer();
    }

    private void OnRetryClick(object sender, RoutedEventArgs e)
    {
      this.exn();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
      this.exm();
    }

    private void OnTaskCommand(object sender, EventArgs e)
    {
      this.exk();
    }

    private void OnTaskPanelClosed(object sender, EventArgs e)
    {
      az.WpfUtil.SetVisibility(false, (UIElement) this.taskView);
    }

    public OnCopiedFileExists GetConflictOption()
    {
      return (OnCopiedFileExists) this.conflictOptionList.SelectedIndex;
    }

    /// <summary>
    /// Sets up the progress view with an image and the target's DisplayPath, then calls exf with
    /// the helper value for this window, and then updates visibility.
    /// </summary>
    private void StartTransfer()
    {
      this.progressView.aiqb(ResourceImages.iss(LocalizedText.htr(-1439101893)));
      this.progressView.aiqc(this.GetTargetLocation().DisplayPath);
      this.statusView.aell();
      this.exf(WindowHelper.jul(this));
      this.UpdateVisibility();
    }

    /// <summary>
    /// Location goes in through the initializer and the other values through setters, all before
    /// Show, because loading starts the transfer.
    /// </summary>
    public static void OpenDialog(
      ILocation location,
      List<string> paths,
      List<string> names,
      ILocation target,
      Window owner)
    {
      FileTransferDialog dialog = new FileTransferDialog()
      {
        Location = location
      };
      dialog.SetItemPaths(paths);
      dialog.SetItemNames(names);
      dialog.SetTargetLocation(target);
      dialog.Owner = owner;
      // Show returns at once and leaves the caller's window usable.
      dialog.Show();
    }

    /// <summary>
    /// A null request opens nothing; otherwise qcy() supplies the paths and qcx() the names.
    /// </summary>
    public static void OpenDialog(TransferRequest request, ILocation target, Window owner)
    {
      if (request == null)
        return;
      FileTransferDialog.OpenDialog(request.Location, request.qcy(), request.qcx(), target, owner);
    }
  }
}

namespace Views
{
  internal sealed partial class OneDriveRenameFolderEditor : PropertyEditorBase
  {
    public OneDriveRenameFolderEditor(Morph.CSContracts.Commands.OneDriveCommandRenameFolder command)
      : base(command)
    {
      this.InitializeComponent();
      this.folderPathEditor.xxs();
      // The path editor is given an image, a label and a callback that passes each path through
      // jdt with both flags false.
      this.folderPathEditor.xxa(Morph.Global.GetImageSource(LocalizedText.htr(-1438940998)), LocalizedText.htr(-1438940960), (Func<string, string>) (path => this.jdt(path, false, false)));
      this.newNameEditor.xxs();
      this.notFoundOptionSelector.antz<FolderNotFoundOption>(null);
      this.conflictOptionSelector.antz<FolderConflictOption>(null);
    }

    public Morph.CSContracts.Commands.OneDriveCommandRenameFolder GetCommand()
    {
      return (Morph.CSContracts.Commands.OneDriveCommandRenameFolder) this.jdr();
    }

    /// <summary>
    /// The editors are filled from the command, FolderPath and NewName through Clone(), and then
    /// the enabled state is refreshed.
    /// </summary>
    public override void ShowProperties()
    {
      this.SetFolderPath(this.GetCommand().FolderPath.Clone());
      this.SetNewName(this.GetCommand().NewName.Clone());
      this.SetNotFoundOption(this.GetCommand().FolderNotFoundOption);
      this.SetConflictOption(this.GetCommand().FolderExistsOption);
      this.RefreshEnabledState();
    }

    /// <summary>
    /// Each editor value is compared with the command's current value. Only differing ones are
    /// reported to jeu, which receives the command, a label, the old value and the new value.
    /// </summary>
    public override void GetPropertyChanges(ChangeCollector changes)
    {
      if (!this.GetFolderPath().Equals(this.GetCommand().FolderPath))
        changes.jeu((object) this.GetCommand(), LocalizedText.htr(-1438931378), (object) this.GetCommand().FolderPath, (object) this.GetFolderPath());
      if (!this.GetNewName().Equals(this.GetCommand().NewName))
        changes.jeu((object) this.GetCommand(), LocalizedText.htr(-1438983791), (object) this.GetCommand().NewName, (object) this.GetNewName());
      if (this.GetNotFoundOption() != this.GetCommand().FolderNotFoundOption)
        changes.jeu((object) this.GetCommand(), LocalizedText.htr(-1438995567), (object) this.GetCommand().FolderNotFoundOption, (object) this.GetNotFoundOption());
      // Inverted test: when the conflict option is unchanged the method returns early; otherwise
      // the last change is reported.
      if (this.GetConflictOption() == this.GetCommand().FolderExistsOption)
        return;
      changes.jeu((object) this.GetCommand(), LocalizedText.htr(-1438995819), (object) this.GetCommand().FolderExistsOption, (object) this.GetConflictOption());
    }

    /// <summary>
    /// Copies all four editor values onto the command without comparing, so unchanged values are
    /// written back too.
    /// </summary>
    public override void Apply()
    {
      this.GetCommand().FolderPath = this.GetFolderPath();
      this.GetCommand().NewName = this.GetNewName();
      this.GetCommand().FolderNotFoundOption = this.GetNotFoundOption();
      this.GetCommand().FolderExistsOption = this.GetConflictOption();
    }

    public override void RefreshEnabledState()
    {
      this.folderPathEditor.xxd(this.jdu());
    }

    private TypifiedText GetFolderPath()
    {
      return this.folderPathEditor.TypifiedText;
    }

    private void SetFolderPath(TypifiedText value)
    {
      this.folderPathEditor.xxn(value, this.jds());
    }

    private TypifiedText GetNewName()
    {
      return this.newNameEditor.TypifiedText;
    }

    private void SetNewName(TypifiedText value)
    {
      this.newNameEditor.xxn(value, this.jds());
    }

    /// <summary>
    /// Both option selectors map SelectedIndex directly to the enum, so the item order must follow
    /// the enum's underlying values.
    /// </summary>
    private FolderNotFoundOption GetNotFoundOption()
    {
      return (FolderNotFoundOption) this.notFoundOptionSelector.SelectedIndex;
    }

    private void SetNotFoundOption(FolderNotFoundOption value)
    {
      this.notFoundOptionSelector.SelectedIndex = (int) value;
    }

    private FolderConflictOption GetConflictOption()
    {
      return (FolderConflictOption) this.conflictOptionSelector.SelectedIndex;
    }

    private void SetConflictOption(FolderConflictOption value)
    {
      this.conflictOptionSelector.SelectedIndex = (int) value;
    }
  }
}
