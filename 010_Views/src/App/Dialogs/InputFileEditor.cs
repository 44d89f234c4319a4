/*
 * Edits an InputFileDefinition in place through a three-position mode selector. Index 0 shows a
 * single file path box, index 1 a regular-expression file list, and index 2 a column selector with
 * an include check box for folder mode. SetDefinition stores the definition, takes filter and
 * extension settings from its action when the action implements IActionWithInputFile, and fills
 * the controls. The event handlers then write each user change back into that definition and raise
 * ValueChanged. The path setter passes whatever dataset BindContext last stored, which is null
 * before BindContext runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace App.Dialogs
{
  
  internal sealed partial class InputFileEditor : UserControl
  {
    
    // A signal that is sent if the property of the input file definition has changed.
    public event EventHandler ValueChanged;
    /// <summary>
    /// Raised after every visibility update of the mode-specific controls, both when a definition
    /// is loaded and when the mode changes.
    /// </summary>
    public event EventHandler RefreshRequested;

    /// <summary>
    /// Passed to the pattern dialog; SetDefinition overwrites it from the action when the action
    /// implements IActionWithInputFile.
    /// </summary>
    private string _searchExtensions = string.Empty;

    /// <summary>
    /// Handlers write into this object directly, so they need SetDefinition to have stored a
    /// non-null definition with an action.
    /// </summary>
    private InputFileDefinition _inputFileDefinition;
    private MetaDataset _metaDataset;

    // Save some of the state of the mode, as this may have been overwritten by the user
    private InputFileDefinitionMode _includeExcludeMode = InputFileDefinitionMode.IncludeRegex;
    /// <summary>
    /// IncludeFilePaths as last seen in a regex mode; restored when index 1 is chosen.
    /// </summary>
    private bool _includeExcludeIncludeFilePaths = false;
    /// <summary>
    /// IncludeFilePaths as last seen in Folder mode; restored when index 2 is chosen and updated by
    /// the check box.
    /// </summary>
    private bool _excludeIncludeFilePaths = false;

    public InputFileEditor()
    {
      this.InitializeComponent();

      this.SetFilter("All Files|*.*");
      this.SetNewParameterName("File Path");
      this.SetIsRequired(true);
    }

    public string GetSearchExtensions()
    {
      return _searchExtensions;
    }

    public void SetSearchExtensions(string value)
    {
      _searchExtensions = value;
    }

    /// <summary>
    /// Set all the general properties for how the control will function.
    /// </summary>
    public void BindContext(Project project, Module module, MetaDataset metaDataset)
    {
      _metaDataset = metaDataset;

      filePathControl.ShowOpenButton(Localizer.Localize("FileType..."), project, module, _metaDataset);
    }

    private void PopulateInputFileDefinition()
    {
      // Without a definition or an action, the controls keep what they showed before, including
      // after SetDefinition(null).
      if (_inputFileDefinition == null || _inputFileDefinition.Action == null)
      {
        return;
      }
      // Save the last include/exclude filter settings used
      if (!HelperUtil.IsOneOf(_inputFileDefinition.Mode, InputFileDefinitionMode.SingleFile, InputFileDefinitionMode.Folder))
      {
        _includeExcludeMode = _inputFileDefinition.Mode;
        _includeExcludeIncludeFilePaths = _inputFileDefinition.IncludeFilePaths;
      }
      else if (_inputFileDefinition.Mode == InputFileDefinitionMode.Folder)
      {
        _excludeIncludeFilePaths = _inputFileDefinition.IncludeFilePaths;
      }

      // Maps the mode to a selector position: SingleFile 0, IncludeRegex or ExcludeRegex 1, Folder
      // 2. Any other mode leaves the position unchanged.
      if (_inputFileDefinition.Mode == InputFileDefinitionMode.SingleFile)
      {
        modeSelector.SelectedIndex = 0;
      }
      else if (HelperUtil.IsOneOf(_inputFileDefinition.Mode, InputFileDefinitionMode.ExcludeRegex, InputFileDefinitionMode.IncludeRegex))
      {
        modeSelector.SelectedIndex = 1;
      }
      else if (_inputFileDefinition.Mode == InputFileDefinitionMode.Folder)
      {
        modeSelector.SelectedIndex = 2;
      }

      this.TypifiedFilePath = _inputFileDefinition.FileName;

      // Handlers are detached while the check box is set from the definition. Otherwise
      // IncludeCheckBox_CheckedChanged would write the value back, overwrite the remembered folder
      // setting and raise ValueChanged for a change the user did not make.
      includeCheckBox.Checked -= this.IncludeCheckBox_CheckedChanged;
      includeCheckBox.Unchecked -= this.IncludeCheckBox_CheckedChanged;
      this.SetIncludeFilePaths(_inputFileDefinition.IncludeFilePaths);
      includeCheckBox.Checked += this.IncludeCheckBox_CheckedChanged;
      includeCheckBox.Unchecked += this.IncludeCheckBox_CheckedChanged;

      // Filling the list must not write ColumnName back or raise ValueChanged either. The items
      // are the known column names of the action's first input, which the explicit cast requires
      // to be a MetaDataset.
      columnSelector.SelectionChanged -= this.ColumnNameComboBox_SelectionChanged;
      columnSelector.Fill(MetaDataset.GetKnownColumnNames((MetaDataset)_inputFileDefinition.Action.FirstInput, _inputFileDefinition.ColumnName), _inputFileDefinition.ColumnName, false);
      columnSelector.SelectionChanged += this.ColumnNameComboBox_SelectionChanged;

      this.ShowCorrectUiStuffFromSelection();
      this.SetModeText();
    }

    private void ShowCorrectUiStuffFromSelection()
    {
      // Only the controls of the selected position are visible. The calculated notice also needs
      // folder mode and a first input that is not calculated; that check reads the definition's
      // action.
      WpfUtil.SetVisibility(modeSelector.SelectedIndex == 0, filePathControl);
      WpfUtil.SetVisibility(modeSelector.SelectedIndex == 1, multipleFileList);
      WpfUtil.SetVisibility(modeSelector.SelectedIndex == 2, columnSelector, includeCheckBox);
      WpfUtil.SetVisibility(modeSelector.SelectedIndex == 2 && !_inputFileDefinition.Action.IsFirstInputCalculated, calculatedNotice);
      this.OnRefreshRequested();
    }

    private void SetModeText()
    {
      // Positions 1 and 2 share the regular-expression hint; only position 0 gets the
      // relative-path text.
      this.statusText.Text = modeSelector.SelectedIndex == 0 ? Localizer.Localize("The file path/name is relative to...") : Localizer.Localize("The regular expression should match...");
    }

    public bool IsPathValid()
    {
      // Only SingleFile mode checks the relative path; every other mode counts as valid.
      return this.GetDefinition().Mode != InputFileDefinitionMode.SingleFile || this.filePathControl.ValidateRelativePath();
    }

    public bool ValidateSelection()
    {
      // SingleFile validates the path box, IncludeRegex rejects an empty pattern list after
      // focusing it and showing a message, and Folder requires a column. ExcludeRegex and any
      // other mode pass.
      if (this.GetDefinition().Mode == InputFileDefinitionMode.SingleFile)
      {
        return filePathControl.Validate("File Path");
      }

      if (this.GetDefinition().Mode == InputFileDefinitionMode.IncludeRegex)
      {
        if (this.GetDefinition().IsEmptyMultiple)
        {
          multipleFileList.Focus();
          MessageBoxService.ShowMessage("Please specify a Regular Expression to select input files.", this);
          return false;
        }
      }
      else if (this.GetDefinition().Mode == InputFileDefinitionMode.Folder)
      {
        return columnSelector.ValidateRequired("Please select a column name");
      }

      return true;
    }

    public InputFileDefinition GetDefinition()
    {
      return _inputFileDefinition;
    }

    public void SetDefinition(InputFileDefinition inputFileDefinition)
    {
      // Setting the definition already held does nothing, so the controls are not refilled and the
      // remembered settings are untouched.
      if (_inputFileDefinition == inputFileDefinition)
      {
        return;
      }

      _inputFileDefinition = inputFileDefinition;

      // Try to set the settings from the IActionWithInputFile interface of the action
      IActionWithInputFile actionWithInputFile = _inputFileDefinition == null ? null : (_inputFileDefinition.Action as IActionWithInputFile);
      if (actionWithInputFile != null)
      {
        this.SetFilter(actionWithInputFile.Filter);
        this.SetDefaultExtension(actionWithInputFile.DefaultExtension);
        this.SetSearchExtensions(actionWithInputFile.SearchExtensions);
      }

      this.PopulateInputFileDefinition();
    }

    public string GetDefaultExtension()
    {
      return this.filePathControl.DefaultExt;
    }

    public void SetDefaultExtension(string value)
    {
      this.filePathControl.DefaultExt = value;
    }

    public string GetFilter()
    {
      return this.filePathControl.Filter;
    }

    public void SetFilter(string value)
    {
      this.filePathControl.Filter = value;
    }

    public string GetNewParameterName()
    {
      return this.filePathControl.NewParameterName;
    }

    public void SetNewParameterName(string value)
    {
      this.filePathControl.NewParameterName = value;
    }

    public bool GetIsRequired()
    {
      return this.filePathControl.IsRequired;
    }

    public void SetIsRequired(bool value)
    {
      this.filePathControl.IsRequired = value;
    }

    private TypifiedPath TypifiedFilePath
    {
      get { return this.filePathControl.TypifiedPath; }
      set { this.filePathControl.SetTypfiedPathWithColumnNames(value, _metaDataset); }
    }

    public string ColumnName
    {
      get { return this.columnSelector.SelectedValue; }
    }


    public bool GetIncludeFilePaths()
    {
      return this.includeCheckBox.IsChecked.Value;
    }

    public void SetIncludeFilePaths(bool value)
    {
      this.includeCheckBox.IsChecked = value;
    }

    private void ModeSelector_SelectionChanged(object sender, EventArgs e)
    {
      // Index 1 restores the regex mode and IncludeFilePaths remembered earlier, which are
      // IncludeRegex and false before any are seen. Index 2 restores the folder value and mirrors
      // it in the check box with the handlers detached. Index 0 only changes the mode.
      if (this.modeSelector.SelectedIndex == 0)
      {
        _inputFileDefinition.Mode = InputFileDefinitionMode.SingleFile;
      }
      else if (this.modeSelector.SelectedIndex == 1)
      {
        _inputFileDefinition.Mode = _includeExcludeMode;
        _inputFileDefinition.IncludeFilePaths = _includeExcludeIncludeFilePaths;
      }
      else if (this.modeSelector.SelectedIndex == 2)
      {
        _inputFileDefinition.Mode = InputFileDefinitionMode.Folder;
        _inputFileDefinition.IncludeFilePaths = _excludeIncludeFilePaths;

        includeCheckBox.Checked -= this.IncludeCheckBox_CheckedChanged;
        includeCheckBox.Unchecked -= this.IncludeCheckBox_CheckedChanged;
        this.SetIncludeFilePaths(_inputFileDefinition.IncludeFilePaths);
        includeCheckBox.Checked += this.IncludeCheckBox_CheckedChanged;
        includeCheckBox.Unchecked += this.IncludeCheckBox_CheckedChanged;
      }

      this.ShowCorrectUiStuffFromSelection();
      this.SetModeText();
      this.OnValueChanged(EventArgs.Empty);
    }

    private void FilePathControl_Changed(object sender, EventArgs e)
    {
      this.OnValueChanged(EventArgs.Empty);
    }

    private void PatternChangeButton_Click(object sender, RoutedEventArgs e)
    {
      this.ShowChangePatternDialog();
    }

    private void ColumnNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      _inputFileDefinition.ColumnName = this.ColumnName;
      this.OnValueChanged(EventArgs.Empty);
    }
    private void IncludeCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
    {
      // The check box is visible only in folder mode, so its value is also kept as the remembered
      // folder setting.
      _inputFileDefinition.IncludeFilePaths = this.GetIncludeFilePaths();
      _excludeIncludeFilePaths = _inputFileDefinition.IncludeFilePaths;
      this.OnValueChanged(EventArgs.Empty);
    }

    private void ShowChangePatternDialog()
    {
      try
      {
        // When the dialog returns true, the mode and IncludeFilePaths it left on the definition
        // become the settings that index 1 restores later. Exceptions go to Global.HandleException
        // and are not rethrown.
        if (ItemEditorDialog.Edit(this.GetDefinition(), _metaDataset, this.GetSearchExtensions(), Window.GetWindow(this)))
        {
          // Save the last include/exclude filter settings used
          _includeExcludeMode = _inputFileDefinition.Mode;
          _includeExcludeIncludeFilePaths = _inputFileDefinition.IncludeFilePaths;

          this.OnValueChanged(EventArgs.Empty);
        }
      }
      catch (Exception ex)
      {
        Global.HandleException(ex);
      }
    }

    public string GetFirstFile2(Project project, ParameterCollection parameterCollection, MetaDataset metaDataset)
    {
      return this.GetDefinition().GetFirstFile(project, parameterCollection, metaDataset);
    }

    public string TryGetFirstFile(Project project, ParameterCollection parameterCollection, MetaDataset metaDataset)
    {
      return GetDefinition().SafeGetFirstFile(project, parameterCollection, metaDataset);
    }

    public int FirstColumnWidth
    {
      // The given total is split so the second column keeps its width: a total of 300 with a
      // second column of 120 gives the first column 180 pixels.
      set { this.firstColumn.Width = new GridLength(value - this.secondColumn.Width.Value, GridUnitType.Pixel); }
    }

    private void OnValueChanged(EventArgs e)
    {
      if (ValueChanged != null)
      {
        ValueChanged(this, e);
      }
    }

    private void OnRefreshRequested(EventArgs e)
    {
      if (RefreshRequested != null)
      {
        RefreshRequested(this, e);
      }
    }

    private void OnRefreshRequested()
    {
      this.OnRefreshRequested(EventArgs.Empty);
    }
  }
}
