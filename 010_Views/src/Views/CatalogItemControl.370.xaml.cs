using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.Catalog.FieldControls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

#nullable disable
namespace Views
{
  /// <summary>Interaction logic for CatalogResultPicker.xaml</summary>
  internal sealed partial class CatalogResultPicker : UserControl
  {
    /// <summary>
    /// Loads the page (the class had no constructor, so its page was never loaded). The page
    /// gives the type box no options; it takes the enum's members in order, as its selection is
    /// read as the enum.
    /// </summary>
    public CatalogResultPicker()
    {
      this.InitializeComponent();
      this.cbName.Initialize<CatalogResultType>();
    }

    /// <summary>
    /// Raised when the selected result type changes.
    /// </summary>
    public event EventHandler ResultChanged;

    /// <summary>
    /// Checking either radio button reruns the same mode update, because the update reads the
    /// current radio state instead of relying on which button raised the event.
    /// </summary>
    private void RadioButtonDocument_Checked(object sender, RoutedEventArgs e)
    {
      this.SetDocumentMode();
    }

    private void RadioButtonEmpty_Checked(object sender, RoutedEventArgs e)
    {
      this.SetDocumentMode();
    }

    /// <summary>
    /// Runs when the catalog path box loses focus. It copies the chosen item's result type into the
    /// type combo so both controls agree.
    /// </summary>
    private void CatalogDocumentTypeSelectionControlCatalogDocumentControl_OnChangeType(
      object sender,
      RoutedEventArgs e)
    {
      // Nothing is selected yet, so the current type is kept.
      if (this.CatalogDocumentTypeSelectionControl.GetSelectedItem() == null)
        return;
      this.SetResultType(this.CatalogDocumentTypeSelectionControl.GetSelectedItem().ResultType);
    }

    private void cbName_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.RaiseResultChanged(EventArgs.Empty);
    }

    #region Methods

    /// <summary>Checks whether or not the input is valid.</summary>
    public bool Validate()
    {
      return !this.IsLatestSelected() || this.CatalogDocumentTypeSelectionControl.ValidateInput(ResourceStrings.ResolveString(548617709), false, (Action) null, false);
    }

    /// <summary>Sets the document mode.</summary>
    private void SetDocumentMode()
    {
      // Catalog-item mode shows the path box and locks the type combo. Empty mode hides the path
      // box and lets the user pick the type.
      WpfUtil.SetVisibility(this.IsLatestSelected(), this.CatalogDocumentTypeSelectionControl);
      WpfUtil.EnableControls(!this.IsLatestSelected(), this.cbName);
    }

    /// <summary>
    /// Gets a flag indicating whether or not document mode is checked.
    /// </summary>
    public bool IsLatestSelected() => this.useLatestRadio.IsChecked.Value;

    /// <summary>Sets the flag indicating whether or not to use a catalog item.</summary>
    public void SelectMode(bool displayAsTable)
    {
      // Checking a radio button raises its Checked handler, so the visibility and enabled states
      // follow right away.
      if (displayAsTable)
        this.useLatestRadio.IsChecked = new bool?(true);
      else
        this.RadioButtonEmpty.IsChecked = new bool?(true);
    }

    /// <summary>Gets the selected type.</summary>
    public CatalogResultType GetResultType() => this.cbName.SelectedEnumValue<CatalogResultType>();

    /// <summary>Sets the selected type.</summary>
    public void SetResultType(CatalogResultType t) => this.cbName.SelectedValue = t;

    /// <summary>Acquires the catalog item chosen in this control.</summary>
    public async Task<CatalogItem> PickItemAsync()
    {
      CatalogItem c = null;
      if (this.IsLatestSelected())
      {
        if (this.CatalogDocumentTypeSelectionControl.GetSelectedItem() != null)
        {
          c = await CatalogOperations.GetItemAsync(this.CatalogDocumentTypeSelectionControl.GetSelectedItem().Id, true, true, true, true, Window.GetWindow(this));
          // If the stored item's result type differs from the combo's type, its result is replaced
          // with a fresh empty result of the combo's type. The caller then always gets the type
          // shown in the combo.
          if (c != null && c.ResultType != this.GetResultType())
            c.Result = CatalogResultBase.Create(this.GetResultType());
        }
      }
      else
      {
        // A new item holds only an empty result of the chosen type, plus the icon name that fits
        // that type.
        c = new CatalogItem()
        {
          Result = CatalogResultBase.Create(this.GetResultType())
        };
        CatalogOperations.ApplyIconName(c);
      }
      return c;
    }

    /// <summary>Sets the catalog item.</summary>
    public void SetItem(CatalogItem t)
    {
      this.CatalogDocumentTypeSelectionControl.SetSelectedItem(t);
    }

    /// <summary>Raises the <see cref="ResultChanged"/> event.</summary>
    protected void RaiseResultChanged(EventArgs e)
    {
      this.ResultChanged?.Invoke(this, e);
    }

    #endregion
  }

  /// <summary>Interaction logic for GoogleDriveDeleteFolderEditor.xaml</summary>
  internal sealed partial class GoogleDriveDeleteFolderEditor : GoogleDriveCommandEditor
  {
    #region Construction

    /// <summary>Intializes a control for the given command.</summary>
    public GoogleDriveDeleteFolderEditor(GoogleDriveCommandDeleteFolder cmd)
      : base(cmd)
    {
      this.InitializeComponent();
      this.folderPathBox.HideListOption();
      this.folderPathBox.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), "Enter the folder path to be deleted.", new Func<string, string>(this.ShowFolderDialog));
      // A null exclusion list shows every enum value in declaration order. The selected index and
      // the enum value can then be cast to each other directly.
      this.notFoundOptionBox.SetEnumOptionsExcept<FolderNotFoundOption>(null);
    }

    /// <summary> Gets the command bound to this control.</summary>
    public new GoogleDriveCommandDeleteFolder GetCommand()
    {
      return (GoogleDriveCommandDeleteFolder) base.GetCommand();
    }

    #endregion

    #region Methods

    public override void ShowProperties()
    {
      // A clone is shown so that edits in the box do not change the command. GetPropertyChanges
      // can then compare against the untouched value.
      this.SetFolderPath(this.GetCommand().FolderPath.Clone());
      this.SetFolderNotFoundOption(this.GetCommand().FolderNotFoundOption);
      // Runs after the path is set, so the input mode fits the current file-browser state.
      this.OnFileBrowserSet();
    }

    /// <summary>
    /// Adds an old/new entry only for each property whose value differs from the command's. If
    /// nothing changed, nothing is added.
    /// </summary>
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
      TypifiedText folderPath = this.GetFolderPath();
      if (!folderPath.Equals(this.GetCommand().FolderPath))
        propertyChanges.AddItem(this.GetCommand(), "FolderPath", this.GetCommand().FolderPath, folderPath);
      FolderNotFoundOption folderNotFoundOption = this.GetFolderNotFoundOption();
      if (folderNotFoundOption == this.GetCommand().FolderNotFoundOption)
        return;
      propertyChanges.AddItem(this.GetCommand(), "FolderNotFoundOption", this.GetCommand().FolderNotFoundOption, folderNotFoundOption);
    }

    /// <inheritdoc />
    public override void Apply()
    {
      // Writes the control values straight into the command. Unlike GetPropertyChanges, this keeps
      // no record of the old values.
      this.GetCommand().FolderPath = this.GetFolderPath();
      this.GetCommand().FolderNotFoundOption = this.GetFolderNotFoundOption();
    }

    /// <inheritdoc />
    public override void OnFileBrowserSet() => this.folderPathBox.SetInputDateMode(this.HasFileBrowser());

    /// <summary>Gets the controls folder path.</summary>
    private TypifiedText GetFolderPath() => this.folderPathBox.TypifiedText;

    /// <summary>Sets the controls folder path.</summary>
    private void SetFolderPath(TypifiedText layoutPath)
    {
      this.folderPathBox.SetValueWithColumns(layoutPath, this.GetFirstInput());
    }

    /// <summary>Gets the control's folder not found option.</summary>
    private FolderNotFoundOption GetFolderNotFoundOption()
    {
      // The index maps directly to the enum because all options are listed in order. A selected
      // index of -1 would give a value outside the defined options.
      return (FolderNotFoundOption) this.notFoundOptionBox.SelectedIndex;
    }

    /// <summary>Sets the folder not found option.</summary>
    private void SetFolderNotFoundOption(FolderNotFoundOption option)
    {
      this.notFoundOptionBox.SelectedIndex = (int) option;
    }

    #endregion
  }

  /// <summary>
  /// Editor of the row commands of a catalog item.
  /// </summary>
  internal sealed class RowCommandsEditor : CatalogCommandsControlBase
  {
    /// <inheritdoc />
    protected override IEnumerable<CatalogItemCommandBase> GetCommands()
    {
      // The catalog item's row list is both read and changed directly by the add, remove and set
      // overrides below.
      return this.GetCatalogItem().RowCommands;
    }

    /// <inheritdoc />
    protected override CatalogItemCommandBase CreateCommand()
    {
      return new CatalogItemRowCommand();
    }

    /// <inheritdoc />
    protected override void OnCommandAdded(CatalogItemCommandBase command)
    {
      // The cast holds because CreateCommand only produces CatalogItemRowCommand instances.
      this.GetCatalogItem().RowCommands.Add((CatalogItemRowCommand) command);
    }

    /// <inheritdoc />
    protected override void OnCommandRemoved(CatalogItemCommandBase command)
    {
      this.GetCatalogItem().RowCommands.Remove((CatalogItemRowCommand) command);
    }

    /// <inheritdoc />
    protected override void SetCommands(IEnumerable<CatalogItemCommandBase> list)
    {
      // Replaces the whole list with a new one. Cast throws if any entry is not a
      // CatalogItemRowCommand.
      this.GetCatalogItem().RowCommands = list.Cast<CatalogItemRowCommand>().ToList<CatalogItemRowCommand>();
    }

    /// <inheritdoc />
    protected override string GetCaption() => Localizer.Localize("Catalog Row Commands");

    /// <inheritdoc />
    protected override string GetHeader()
    {
      return Localizer.Localize("Row command to be processed for the row.");
    }

    /// <inheritdoc />
    protected override string GetEmptyMessage()
    {
      return Localizer.Localize("Row command description");
    }
  }

  /// <summary>Interaction logic for GoogleDriveDeleteFileEditor.xaml</summary>
  internal sealed partial class GoogleDriveDeleteFileEditor : GoogleDriveCommandEditor
  {
    #region Construction

    /// <summary> Intializes a control for the given command.</summary>
    public GoogleDriveDeleteFileEditor(GoogleDriveCommandDeleteFile cmd)
      : base(cmd)
    {
      this.InitializeComponent();
      this.filePathBox.HideListOption();
      this.filePathBox.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), "Enter the file path to delete on the local machine.", (Func<string, string>) (vp => this.ShowFileDialog(vp, true, true)));
      // A null exclusion list shows every enum value, so the selected index matches the enum's
      // declaration order.
      this.TypifiedComboBox.SetEnumOptionsExcept<FileNotFoundOption>(null);
    }

    /// <summary> Gets the command bound to this control.</summary>
    public new GoogleDriveCommandDeleteFile GetCommand()
    {
      return (GoogleDriveCommandDeleteFile) base.GetCommand();
    }

    #endregion

    #region Methods

    public override void ShowProperties()
    {
      // A clone is shown so edits stay in the control until Apply, and GetPropertyChanges compares
      // against the original.
      this.SetRemoteFilePath(this.GetCommand().RemoteFilePath.Clone());
      this.SetFileNotFoundOption(this.GetCommand().FileNotFoundOption);
      this.OnFileBrowserSet();
    }

    /// <summary>
    /// Records only the properties that differ from the command, each with its old and new value.
    /// </summary>
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
      TypifiedText remoteFilePath = this.GetRemoteFilePath();
      if (!remoteFilePath.Equals(this.GetCommand().RemoteFilePath))
        propertyChanges.AddItem(this.GetCommand(), "RemoteFilePath", this.GetCommand().RemoteFilePath, remoteFilePath);
      FileNotFoundOption fileNotFoundOption = this.GetFileNotFoundOption();
      if (fileNotFoundOption == this.GetCommand().FileNotFoundOption)
        return;
      propertyChanges.AddItem(this.GetCommand(), "FileNotFoundOption", this.GetCommand().FileNotFoundOption, fileNotFoundOption);
    }

    /// <inheritdoc />
    public override void Apply()
    {
      this.GetCommand().RemoteFilePath = this.GetRemoteFilePath();
      this.GetCommand().FileNotFoundOption = this.GetFileNotFoundOption();
    }

    /// <inheritdoc />
    public override void OnFileBrowserSet() => this.filePathBox.SetInputDateMode(this.HasFileBrowser());

    /// <summary>Gets the controls remote file path.</summary>
    private TypifiedText GetRemoteFilePath() => this.filePathBox.TypifiedText;

    /// <summary>Sets the controls remote file path.</summary>
    private void SetRemoteFilePath(TypifiedText remoteFilePath)
    {
      this.filePathBox.SetValueWithColumns(remoteFilePath, this.GetFirstInput());
    }

    /// <summary>Gets the control's file not found option.</summary>
    private FileNotFoundOption GetFileNotFoundOption()
    {
      // The index maps directly to the enum because every option is shown in order.
      return (FileNotFoundOption) this.TypifiedComboBox.SelectedIndex;
    }

    /// <summary>Sets the file not found option.</summary>
    private void SetFileNotFoundOption(FileNotFoundOption option)
    {
      this.TypifiedComboBox.SelectedIndex = (int) option;
    }

    #endregion
  }
}
