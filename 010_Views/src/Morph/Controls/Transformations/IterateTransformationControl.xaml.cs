/*
 * Edits an iterate action: a project file to run, an iteration mode, an optional result table,
 * parameter bindings and a failure option. ShowPropertiesOverride copies the action into the
 * controls. Validate checks them, GetPropertyChangesOverride lists changed values under names
 * looked up from resources, and Apply writes them back. The project read into _project drives the
 * parameter editor and the result-table list and is reread when the path changes.
 * _prevProjectFileName lets ShowIterationParameters decide between rebuilding the parameters for a
 * new project and showing the stored ones.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
  /// <summary>
  /// Interaction logic for IterateTransformationControl.xaml
  /// </summary>
  internal partial class IterateTransformationControl : ActionEditorBase
  {
    /// <summary>
    /// Project read from the chosen file; it is null when no path is set or reading threw.
    /// </summary>
    private Project _project;
    /// <summary>
    /// Path whose parameters are on screen; it is compared against the current path before being
    /// replaced.
    /// </summary>
    private TypifiedPath _prevProjectFileName;

    public IterateTransformationControl()
    {
      InitializeComponent();
    }

    private void control_Loaded(object sender, RoutedEventArgs e)
    {
      ctlProjectFileName.ShowOpenButton(ResourceStrings.Lookup(1419646789), GetProject(), OpenProject);
      this.ctlParameters.SetChangeSink(this.GetContext());
    }

    public IterateTransformation CastedTransformation { get { return (IterateTransformation)this.GetAction(); } }

    public override void ShowPropertiesOverride()
    {
      this.ctlParameters.SetAction(this.GetAction());
      // Read before the controls are filled, since PreValidate, InitializeResultTableComboBox and
      // ShowIterationParameters all use _project.
      LoadProject(CastedTransformation.ProjectFileName);
      // Equal previous and current paths make the first display use the action's stored
      // parameters.
      _prevProjectFileName = CastedTransformation.ProjectFileName.Clone();

      this.ProjectFileName = CastedTransformation.ProjectFileName.Clone();
      this.IterationMode = CastedTransformation.IterationMode;
      this.FailureOption = CastedTransformation.FailureOption;

      PreValidate();
      InitializeResultTableComboBox();
      ShowIterationParameters();
    }

    public override void Apply()
    {
      CastedTransformation.ProjectFileName = this.ProjectFileName;
      CastedTransformation.IterationMode = this.IterationMode;

      if (CastedTransformation.IterationMode == IterationMode.ResultsInTable)
      {
        CastedTransformation.UseDefaultResultTable = this.UseDefaultResultTable;
        if (!CastedTransformation.UseDefaultResultTable) CastedTransformation.ResultTableName = this.ResultTableName;
        else CastedTransformation.ResultTableName = null;
      }
      else
      {
        // In any other mode the result-table settings go back to default, so a name chosen earlier
        // is not kept.
        CastedTransformation.UseDefaultResultTable = true;
        CastedTransformation.ResultTableName = null;
      }

      CastedTransformation.IterationParameters = this.IterationParameters;
      CastedTransformation.FailureOption = this.FailureOption;
    }

    public override bool Validate()
    {
      // Each check returns false at the first failure, so the user sees one error at a time.
      if (!ctlProjectFileName.Validate())
        return false;

      // The action may not run the project's own file. The comparison ignores case and happens
      // only when the current project has a file path.
      var fn = MorphUtil.SafeGetTypifiedPathValue(this.ProjectFileName, this.GetProject());
      if (!string.IsNullOrEmpty(this.GetProject().FilePath) && StringUtil.AreStringsEqualCaseInsensitive(fn, this.GetProject().FilePath))
      {
        ctlProjectFileName.Focus();
        MessageService.ShowError(ResourceStrings.Lookup(1419699876), null);
        return false;
      }

      // The result-table choice matters only in result-table mode, so it is checked only there.
      if (this.IterationMode == IterationMode.ResultsInTable && !cboResultTable.ValidateSelection(ResourceStrings.Lookup(1419646845)))
        return false;

      if (!this.ctlParameters.Validate())
        return false;

      return true;
    }

    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      if (!this.ProjectFileName.Equals(CastedTransformation.ProjectFileName))
        propertyChanges.AddProperty(ResourceStrings.Lookup(1419642991), CastedTransformation.ProjectFileName, this.ProjectFileName);

      if (this.IterationMode != CastedTransformation.IterationMode)
        propertyChanges.AddProperty(ResourceStrings.Lookup(1419700078), CastedTransformation.IterationMode, this.IterationMode);

      if (this.IterationMode == IterationMode.ResultsInTable)
      {
        if (this.UseDefaultResultTable != CastedTransformation.UseDefaultResultTable)
          propertyChanges.AddProperty(ResourceStrings.Lookup(1419642894), CastedTransformation.UseDefaultResultTable, this.UseDefaultResultTable);
        // A changed name is listed only when a specific table, not the default entry at index 0,
        // is selected.
        if (!this.UseDefaultResultTable && this.ResultTableName != CastedTransformation.ResultTableName)
          propertyChanges.AddProperty(ResourceStrings.Lookup(1419642922), CastedTransformation.ResultTableName, this.ResultTableName);
      }

      // A null parameter collection from the editor is treated as unchanged; otherwise the two
      // collections are compared in order with IterationParameterComparer.
      if (this.IterationParameters != null && !this.IterationParameters.SequenceEqual(CastedTransformation.IterationParameters, new IterationParameterComparer()))
        propertyChanges.AddProperty(ModelObject.DataFlowPropertyName, CastedTransformation.IterationParameters, this.IterationParameters);

      if (this.FailureOption != CastedTransformation.FailureOption)
        propertyChanges.AddProperty(ResourceStrings.Lookup(1419643790), CastedTransformation.FailureOption, this.FailureOption);
    }

    public override void SetInitialFocus()
    {
      ctlProjectFileName.Focus();
    }

    private void LoadProject(TypifiedPath fileName)
    {
      // An empty path and a failed read both leave _project null; the exception is swallowed, and
      // PreValidate shows the not-loaded message instead.
      if (!string.IsNullOrEmpty(fileName.Value))
      {
        try
        {
          var fullPath = MorphUtil.GetTypifiedPathValue(fileName, GetProject());

          this._project = new Project();
          this._project.ReadFile(fullPath);
        }
        catch (Exception)
        {
          this._project = null;
        }
      }
      else
        this._project = null;

      // Called for the null case too, so the editor drops a project from an earlier path.
      ctlParameters.SetProject(this._project);
    }

    private void ShowIterationParameters()
    {
      var prevPF = MorphUtil.SafeGetTypifiedPathValue(this._prevProjectFileName,
        this.GetProject());
      var pf = MorphUtil.SafeGetTypifiedPathValue(this.ProjectFileName, this.GetProject());

      // Parameters are rebuilt only when a project loaded and its path differs from the previous
      // one ignoring case; for example, going from a.proj to A.PROJ keeps the stored parameters.
      if (this._project != null
        && !StringUtil.AreStringsEqualCaseInsensitive(prevPF, pf))
      {
        // project has changed. Need to show parameters for this project.
        ctlParameters.ReloadParameters();
        return;
      }

      // we didn't get a new project this time. So just reload the parameters 
      // from the transformation.
      ctlParameters.SetParameters(CastedTransformation.IterationParameters.Clone());
    }

    private void InitializeResultTableComboBox()
    {
      // Index 0 is a placeholder for the default result table, which UseDefaultResultTable reads
      // back.
      var defaultTable = new Table(ResourceStrings.Lookup(1419643091));
      var tables = new List<Table>() { defaultTable };

      // With no project, a saved name can only be offered as a pending new table, with the
      // placeholder as the list.
      if (this._project == null)
      {
        if (!string.IsNullOrEmpty(CastedTransformation.ResultTableName))
          cboResultTable.BeginNewTable(tables, CastedTransformation.ResultTableName, null, false, defaultTable);
        else
          cboResultTable.LoadTables(tables, defaultTable, null, defaultTable);
        return;
      }

      tables.AddRange(this._project.Tables);

      Table rt;
      if (!string.IsNullOrEmpty(CastedTransformation.ResultTableName))
      {
        // A saved name that matches a project table by key is selected; otherwise it becomes a
        // pending new table alongside the project's tables.
        rt = this._project.ModelObjects.FindTableByKey(CastedTransformation.ResultTableName);
        if (rt != null)
          cboResultTable.LoadTables(tables, rt, null, defaultTable);
        else
          cboResultTable.BeginNewTable(tables, CastedTransformation.ResultTableName, null, true, defaultTable);
        return;
      }

      if (CastedTransformation.UseDefaultResultTable)
      {
        cboResultTable.LoadTables(tables, defaultTable, null, defaultTable);
        return;
      }

      // With neither a name nor the default flag, the combo preselects the project's result table,
      // or else the table picked by CollectionChecks.First.
      rt = this._project.ResultTable == null ? CollectionChecks.First(this._project.Tables) : this._project.ResultTable.Value;
      cboResultTable.LoadTables(tables, rt, null, defaultTable);
    }

    private void PreValidate()
    {
      // An empty path counts as loaded, so only a path that failed to read is reported.
      var isProjectLoaded = this._project != null || string.IsNullOrEmpty(this.ProjectFileName.Value);

      // onscreen validations
      this.lblPrevalidation.Text = string.Empty;
      // One message at most: both problems first, then an uncalculated first input, then an
      // unloaded project.
      if (!isProjectLoaded && !this.GetAction().IsFirstInputCalculated)
        this.lblPrevalidation.Text = ResourceStrings.Lookup(1419699992);
      else if (!this.GetAction().IsFirstInputCalculated)
        this.lblPrevalidation.Text = ResourceStrings.Lookup(1419699214);
      else if (!isProjectLoaded)
        this.lblPrevalidation.Text = ResourceStrings.Lookup(1419643107);

      WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation.Text), this.lblPrevalidation);

      // The add button and column tooltips are refreshed after the state check, because both
      // depend on the project just loaded.
      ctlParameters.UpdateAddEnabled();

      GetContext().NotifyColumnTransformationUpdateToolTips();
    }

    private void ctlProjectFileName_ValueOrTypeChanged(object sender, EventArgs e)
    {
      // Re-entering the loaded project's path is ignored, which keeps the current parameters.
      if (this._project != null)
      {
        var fileName = MorphUtil.SafeGetTypifiedPathValue(this.ProjectFileName, this.GetProject());
        if (StringUtil.AreStringsEqualCaseInsensitive(this._project.FilePath, fileName))
          return;
      }

      LoadProject(this.ProjectFileName);
      PreValidate();
      InitializeResultTableComboBox();
      ShowIterationParameters();
      // Updated only after ShowIterationParameters, which needs the old path to detect the switch.
      _prevProjectFileName = this.ProjectFileName.Clone();
    }

    private void OpenProject()
    {
      try
      {
        var projFileName = MorphUtil.GetTypifiedPathValue(this.ProjectFileName, this.GetProject());
        // A missing file is raised as an exception so it reaches the same error message as other
        // open failures.
        if (!File.Exists(projFileName)) throw new Exception(ResourceStrings.Lookup(1419656771) + projFileName + ".");
        AppServices.OpenFile(projFileName, null);
      }
      catch (Exception ex)
      {
        MessageService.ShowError(ResourceStrings.Lookup(1419643179) + StringUtil.AppendIfNotEndsWith(ex.Message, "."), null);
      }
    }

    private void rsIterationMode_SelectionChanged(object sender, ConnectorErrorEventArgs e)
    {
      // The result-table label and combo are shown only for the second mode option.
      WpfUtil.SetVisibility(this.rsIterationMode.SelectedIndex == 1, this.tbResultTable, this.cboResultTable);
      GetContext().NotifyColumnTransformationUpdateToolTips();
    }

    #region helper properites

    public IterationParameterCollection IterationParameters
    {
      get
      {
        return this.ctlParameters.GetParameters();
      }
      set
      {
        this.ctlParameters.SetParameters(value);
      }
    }

    private TypifiedPath ProjectFileName
    {
      get
      {
        return ctlProjectFileName.TypifiedPath;
      }
      set
      {
        ctlProjectFileName.TypifiedPath = value;
      }
    }

    private IterationMode IterationMode
    {
      get
      {
        // The selected index is cast directly, so the selector's option order must follow the
        // IterationMode values.
        return (IterationMode)this.rsIterationMode.SelectedIndex;
      }
      set
      {
        this.rsIterationMode.SelectedIndex = (int)value;
        WpfUtil.SetVisibility(this.rsIterationMode.SelectedIndex == 1, this.tbResultTable, this.cboResultTable);
        GetContext().NotifyColumnTransformationUpdateToolTips();
      }
    }

    private bool UseDefaultResultTable
    {
      get
      {
        return this.cboResultTable.GetSelectedIndex() == 0;
      }
    }

    private string ResultTableName
    {
      get
      {
        return this.cboResultTable.GetSelectedName();
      }
    }

    private IterationFailureOption FailureOption
    {
      get
      {
        // The same index-to-enum cast applies here; the failure-option selector's order must
        // follow IterationFailureOption.
        return (IterationFailureOption)(this.rsFailureOption.SelectedIndex);
      }
      set
      {
        this.rsFailureOption.SelectedIndex = (int)value;
      }
    }

    #endregion
  }
}
