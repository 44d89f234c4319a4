/*
 * Edits one InputFileDefinition through three modes picked in ModeSelector: index 0 is an exact
 * file in FilePathControl, index 1 is a folder with or without subfolders in ConstantPanel, and
 * index 2 is multiple folders read from a column of the action's first input through
 * ColumnSelector and IncludeToggle. SetInputFileDefinition keeps the definition, copies filter,
 * extension and search values from an action that supplies them, then InitControlFile pushes the
 * definition into the controls. The UI handlers write straight back into that same object and
 * raise Changed, and ShowSection raises VisibilityChanged. The stored fields remember the folder
 * mode and the include flag of each mode, so switching back restores earlier choices.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
  internal sealed partial class InputFileEditor : UserControl
  {
    private InputFileDefinition? inputFileDefinition;
    private string initialDirectory = string.Empty;
    private MetaDataset? iterationDataset;
    /// <summary>
    /// Folder mode restored when index 1 is chosen; starts as AllFilesInFolder.
    /// </summary>
    private InputFileDefinitionMode storedSingleFileMode = InputFileDefinitionMode.AllFilesInFolder;
    /// <summary>
    /// The include flag is kept separately for folder mode and for multiple-folders mode.
    /// </summary>
    private bool storedIncludeSingleFilePaths;
    private bool storedIncludeMultiFilePaths;

    public InputFileEditor()
    {
      InitializeComponent();

      // Defaults that SetInputFileDefinition replaces when the action implements
      // IActionWithInputFile.
      SetFilter("Common|FilterForFilesInItems");
      SetNewParameterName("Common|DefaultExt");
      SetIsRequired(true);
    }

    public string GetSearchExtensions()
    {
      return initialDirectory;
    }

    public void SetSearchExtensions(string directory)
    {
      initialDirectory = directory;
    }

    public void SetContext(Project? project, Module? module, MetaDataset? iterationDataset)
    {
      this.iterationDataset = iterationDataset;
      FilePathControl.ShowOpenButton(Localizer.Localize("Common|OpenInputFile"), project, module, this.iterationDataset, null);
    }

    private void InitControlFile()
    {
      // A missing definition, or one without an action, leaves the controls as they are.
      if (inputFileDefinition?.Action == null)
      {
        return;
      }

      // Any mode other than ExactFile or MultipleFolders counts as a folder mode; for example
      // AllFilesInFolderAndSubFolders with IncludeFilePaths true stores both values, and choosing
      // index 1 later puts both back.
      if (!HelperUtil.IsOneOf(inputFileDefinition.Mode, InputFileDefinitionMode.ExactFile, InputFileDefinitionMode.MultipleFolders))
      {
        storedSingleFileMode = inputFileDefinition.Mode;
        storedIncludeSingleFilePaths = inputFileDefinition.IncludeFilePaths;
      }
      else if (inputFileDefinition.Mode == InputFileDefinitionMode.MultipleFolders)
      {
        storedIncludeMultiFilePaths = inputFileDefinition.IncludeFilePaths;
      }

      // A mode matching none of these branches leaves the selected index unchanged.
      if (inputFileDefinition.Mode == InputFileDefinitionMode.ExactFile)
      {
        ModeSelector.SelectedOptionIndex = 0;
      }
      else if (HelperUtil.IsOneOf(inputFileDefinition.Mode, InputFileDefinitionMode.AllFilesInFolder, InputFileDefinitionMode.AllFilesInFolderAndSubFolders))
      {
        ModeSelector.SelectedOptionIndex = 1;
      }
      else if (inputFileDefinition.Mode == InputFileDefinitionMode.MultipleFolders)
      {
        ModeSelector.SelectedOptionIndex = 2;
      }

      SetTypifiedPathWithColumnNames(inputFileDefinition.FileName);

      // The handlers are detached while the value is loaded, so loading neither writes back to the
      // definition nor raises Changed.
      IncludeToggle.Checked -= IncludeToggle_CheckChanged;
      IncludeToggle.Unchecked -= IncludeToggle_CheckChanged;
      SetIncludeFilePaths(inputFileDefinition.IncludeFilePaths);
      IncludeToggle.Checked += IncludeToggle_CheckChanged;
      IncludeToggle.Unchecked += IncludeToggle_CheckChanged;

      ColumnSelector.SelectionChanged -= ColumnSelector_SelectionChanged;
      // Lists the first input's known columns and preselects the definition's current column, with
      // the selection handler detached for the same reason.
      ColumnSelector.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(inputFileDefinition.Action.FirstInput, inputFileDefinition.ColumnName), inputFileDefinition.ColumnName, false);
      ColumnSelector.SelectionChanged += ColumnSelector_SelectionChanged;

      ShowSection();
      OnSelectedTabChanged();
    }

    private void ShowSection()
    {
      WpfUtil.SetVisibility(ModeSelector.SelectedOptionIndex == 0, FilePathControl);
      WpfUtil.SetVisibility(ModeSelector.SelectedOptionIndex == 1, ConstantPanel);
      WpfUtil.SetVisibility(ModeSelector.SelectedOptionIndex == 2, ColumnSelector, IncludeToggle);
      // The notice appears only in column mode when the action's first input is not calculated; it
      // reads the definition's Action, so a definition must be set.
      WpfUtil.SetVisibility(ModeSelector.SelectedOptionIndex == 2 && inputFileDefinition!.Action.IsFirstInputCalculated == false, UnavailableNotice);

      OnVisibilityChanged();
    }

    private void OnSelectedTabChanged()
    {
      // The singular hint is used for an exact file and the plural for both folder modes.
      HintText.Text = ModeSelector.SelectedOptionIndex == 0 ? Localizer.Localize("Common|File") : Localizer.Localize("Common|Files");
    }

    public InputFileDefinition? GetInputFileDefinition()
    {
      return inputFileDefinition;
    }

    public void SetInputFileDefinition(InputFileDefinition? value)
    {
      // Passing the same instance again skips reinitialization, so the controls are not refreshed
      // from that object.
      if (ReferenceEquals(inputFileDefinition, value))
      {
        return;
      }

      inputFileDefinition = value;
      if (inputFileDefinition != null)
      {
        if (inputFileDefinition.Action is IActionWithInputFile actionWithInputFile)
        {
          SetFilter(actionWithInputFile.Filter);
          SetDefaultExt(actionWithInputFile.DefaultExtension);
          SetSearchExtensions(actionWithInputFile.SearchExtensions);
        }
      }

      InitControlFile();
    }

    public string? GetDefaultExt()
    {
      return FilePathControl.DefaultExt;
    }

    public void SetDefaultExt(string? value)
    {
      FilePathControl.DefaultExt = value;
    }

    public string? GetFilter()
    {
      return FilePathControl.Filter;
    }

    public void SetFilter(string? value)
    {
      FilePathControl.Filter = value;
    }

    public string? GetNewParameterName()
    {
      return FilePathControl.NewParameterName;
    }

    public void SetNewParameterName(string? value)
    {
      FilePathControl.NewParameterName = value;
    }

    public bool GetIsRequired()
    {
      return FilePathControl.IsRequired;
    }

    public void SetIsRequired(bool value)
    {
      FilePathControl.IsRequired = value;
    }

    private TypifiedPath? GetTypifiedPathFromControlFile()
    {
      return FilePathControl.TypifiedPath;
    }

    private void SetTypifiedPathWithColumnNames(TypifiedPath? value)
    {
      FilePathControl.SetTypifiedPathWithColumnNames(value, iterationDataset);
    }

    public string? ColumnName => ColumnSelector.SelectedValue;

    public bool GetIncludeFilePaths()
    {
      return IncludeToggle.IsChecked!.Value;
    }

    public void SetIncludeFilePaths(bool check)
    {
      IncludeToggle.IsChecked = check;
    }

    private void ModeSelector_SelectionChanged(object sender, System.EventArgs e)
    {
      if (ModeSelector.SelectedOptionIndex == 0)
      {
        // Switching to ExactFile leaves IncludeFilePaths as it was.
        inputFileDefinition!.Mode = InputFileDefinitionMode.ExactFile;
      }
      else if (ModeSelector.SelectedOptionIndex == 1)
      {
        inputFileDefinition!.Mode = storedSingleFileMode;
        inputFileDefinition.IncludeFilePaths = storedIncludeSingleFilePaths;
      }
      else if (ModeSelector.SelectedOptionIndex == 2)
      {
        inputFileDefinition!.Mode = InputFileDefinitionMode.MultipleFolders;
        inputFileDefinition.IncludeFilePaths = storedIncludeMultiFilePaths;
        // Only this mode reloads the toggle, since the toggle is visible only here.
        IncludeToggle.Checked -= IncludeToggle_CheckChanged;
        IncludeToggle.Unchecked -= IncludeToggle_CheckChanged;
        SetIncludeFilePaths(inputFileDefinition.IncludeFilePaths);
        IncludeToggle.Checked += IncludeToggle_CheckChanged;
        IncludeToggle.Unchecked += IncludeToggle_CheckChanged;
      }

      ShowSection();
      OnSelectedTabChanged();
      OnChanged();
    }

    private void FilePathControl_TypifiedPathChanged(object sender, System.EventArgs e)
    {
      OnChanged();
    }

    private void FilePathControl_Open(object sender, RoutedEventArgs e)
    {
      OpenControlFile();
    }

    private void ColumnSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      inputFileDefinition!.ColumnName = ColumnName;
      OnChanged();
    }

    private void IncludeToggle_CheckChanged(object sender, RoutedEventArgs e)
    {
      inputFileDefinition!.IncludeFilePaths = GetIncludeFilePaths();
      // The toggle is shown only in multiple-folders mode, so its value is remembered as that
      // mode's flag.
      storedIncludeMultiFilePaths = inputFileDefinition.IncludeFilePaths;

      OnChanged();
    }

    private void OpenControlFile()
    {
      try
      {
        // The dialog edits the definition itself, and a true result reloads the controls; an
        // exception goes to Global.HandleException and the controls are left as they were.
        if (InputFileDialog.ShowInputFileDialog(GetInputFileDefinition()!, iterationDataset, GetSearchExtensions(), Window.GetWindow(this)))
        {
          // The dialog may have changed the mode and include flag, so the controls are reloaded from
          // the definition.
          InitControlFile();

          OnChanged();
        }
      }
      catch (System.Exception ex)
      {
        Global.HandleException(ex, null, null);
      }
    }

    public string? GetFirstFile2(Project? project, ParameterCollection parameters, MetaDataset? iterationDataset)
    {
      return GetInputFileDefinition()!.GetFirstFile(project, parameters, iterationDataset);
    }

    public string? SafeGetFirstFile2(Project? project, ParameterCollection parameters, MetaDataset? iterationDataset)
    {
      return GetInputFileDefinition()!.SafeGetFirstFile(project, parameters, iterationDataset);
    }

    public int LabelWidth
    {
      // The value is the total width of both columns; for example, 150 with a 30-pixel second
      // column makes the first column 120 pixels.
      set => FirstColumn.Width = new GridLength(value - SecondColumn.Width.Value, GridUnitType.Pixel);
    }

    public event System.EventHandler? Changed;
    public event System.EventHandler? VisibilityChanged;

    protected void OnChanged(System.EventArgs e)
    {
      Changed?.Invoke(this, e);
    }

    protected void OnChanged()
    {
      OnChanged(System.EventArgs.Empty);
    }

    protected void OnVisibilityChanged(System.EventArgs e)
    {
      VisibilityChanged?.Invoke(this, e);
    }

    protected void OnVisibilityChanged()
    {
      OnVisibilityChanged(System.EventArgs.Empty);
    }
  }
}
