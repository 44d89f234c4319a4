/*
 * Edits an iterate-table action: the user picks another table from the current project, a project
 * file to run, an iteration mode, an optional result table and parameter bindings.
 * ShowPropertiesOverride copies the action into the controls. Validate checks them,
 * GetPropertyChangesOverride lists what differs, and Apply writes the values back. The project
 * read into _project feeds both the parameter editor and the result-table list, and it is reread
 * when the path changes. _prevProjectFileName keeps the path whose parameters are on screen, so
 * ShowIterationParameters can tell whether the parameters must be rebuilt for a different project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Transformations;
using Views;

namespace Morph.Controls.Transformations
{
  /// <summary>
  /// Interaction logic for IterateTableTransformationControl.xaml
  /// </summary>
  internal partial class IterateTableTransformationControl : ActionEditorBase
  {
    /// <summary>
    /// Project read from the chosen project file; it is null when no path is set or reading failed.
    /// </summary>
    private Project _project;
    /// <summary>
    /// Path whose parameters are currently shown; it is updated only after ShowIterationParameters
    /// has compared it with the new path.
    /// </summary>
    private TypifiedPath _prevProjectFileName;

    public IterateTableTransformationControl()
    {
      InitializeComponent();
    }

    private void control_Loaded(object sender, RoutedEventArgs e)
    {
      ctlProjectFileName.ShowOpenButton(ResourceStrings.Lookup(1419646789), GetProject(), OpenProject);
      this.ctlParameters.SetChangeSink(this.GetContext());
    }

    public IterateTableTransformation CastedTransformation { get { return (IterateTableTransformation)this.GetAction(); } }

    public override void ShowPropertiesOverride()
    {
      this.ctlParameters.SetAction(this.GetAction());

      // A stored table name without a resolved table is kept in the combo as a pending new table
      // rather than dropped.
      if (!string.IsNullOrEmpty(CastedTransformation.OtherTableName) && CastedTransformation.OtherTable == null)
        cboOtherTable.BeginNewTable(this.GetProject().Tables, CastedTransformation.OtherTableName, CastedTransformation.Table, true, null);
      else
        cboOtherTable.LoadTables(this.GetProject().Tables, CastedTransformation.OtherTable, CastedTransformation.Table, null);

      // The project is read before the path control is filled and before PreValidate,
      // InitializeResultTableComboBox and ShowIterationParameters, all of which depend on
      // _project.
      LoadProject(CastedTransformation.ProjectFileName);
      // Making the previous path equal to the stored one means ShowIterationParameters takes the
      // action's own parameters on first show instead of reloading them.
      _prevProjectFileName = CastedTransformation.ProjectFileName.Clone();

      this.ProjectFileName = CastedTransformation.ProjectFileName.Clone();
      this.IterationMode = CastedTransformation.IterationMode;
      PreValidate();
      InitializeResultTableComboBox();
      ShowIterationParameters();
    }

    public override void Apply()
    {
      CastedTransformation.OtherTable = this.OtherTable;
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
        // Outside result-table mode any result-table choice is reset, so no stale name is stored
        // with the action.
        CastedTransformation.UseDefaultResultTable = true;
        CastedTransformation.ResultTableName = null;
      }

      CastedTransformation.IterationParameters = this.IterationParameters;
    }

    public override bool Validate()
    {
      // Checks run in this order and stop at the first failure, so at most one error is reported
      // per call.
      if (!cboOtherTable.ValidateSelection(ResourceStrings.Lookup(1419641246)))
        return false;
      if (OtherTable != null && !ValidationHelper.ValidateTable(this.GetAction(), OtherTable, cboOtherTable, ResourceStrings.Lookup(1419699862)))
        return false;
      if (!ctlProjectFileName.Validate())
        return false;

      // A project that names its own file as the project to iterate is rejected. The comparison
      // ignores case and is skipped when the current project has no file path.
      var fn = MorphUtil.SafeGetTypifiedPathValue(this.ProjectFileName, this.GetProject());
      if (!string.IsNullOrEmpty(this.GetProject().FilePath) && StringUtil.AreStringsEqualCaseInsensitive(fn, this.GetProject().FilePath))
      {
        ctlProjectFileName.Focus();
        MessageService.ShowError(ResourceStrings.Lookup(1419699876), null);
        return false;
      }

      // The result-table combo is checked only in result-table mode.
      if (this.IterationMode == IterationMode.ResultsInTable && !cboResultTable.ValidateSelection(ResourceStrings.Lookup(1419646845)))
        return false;

      if (!this.ctlParameters.Validate())
        return false;

      return true;
    }

    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      // OtherTableName is recorded only when a table is selected; clearing the selection records
      // OtherTable alone.
      if (this.OtherTable != CastedTransformation.OtherTable)
      {
        propertyChanges.AddProperty("OtherTable", CastedTransformation.OtherTable, this.OtherTable);
        if (this.OtherTable != null)
          propertyChanges.AddProperty("OtherTableName", CastedTransformation.OtherTableName, this.OtherTable.Name);
      }

      if (!this.ProjectFileName.Equals(CastedTransformation.ProjectFileName))
        propertyChanges.AddProperty("ProjectFileName", CastedTransformation.ProjectFileName, this.ProjectFileName);

      if (this.IterationMode != CastedTransformation.IterationMode)
        propertyChanges.AddProperty("IterationMode", CastedTransformation.IterationMode, this.IterationMode);

      if (this.IterationMode == IterationMode.ResultsInTable)
      {
        if (this.UseDefaultResultTable != CastedTransformation.UseDefaultResultTable)
          propertyChanges.AddProperty("UseDefaultResultTable", CastedTransformation.UseDefaultResultTable, this.UseDefaultResultTable);
        // A name change counts only when a specific table is chosen, not the default entry at
        // index 0.
        if (!this.UseDefaultResultTable && this.ResultTableName != CastedTransformation.ResultTableName)
          propertyChanges.AddProperty("ResultTableName", CastedTransformation.ResultTableName, this.ResultTableName);
      }

      // Parameters are compared item by item with IterationParameterComparer. A null collection
      // from the editor records no change.
      if (this.IterationParameters != null && !this.IterationParameters.SequenceEqual(CastedTransformation.IterationParameters, new IterationParameterComparer()))
        propertyChanges.AddProperty(ModelObject.DataFlowPropertyName, CastedTransformation.IterationParameters, this.IterationParameters);
    }

    public override void SetInitialFocus()
    {
      cboOtherTable.SetFocus();
    }

    private void LoadProject(TypifiedPath fileName)
    {
      if (!string.IsNullOrEmpty(fileName.Value))
      {
        try
        {
          // Any failure while resolving the path or reading the file leaves _project null instead
          // of throwing. PreValidate then reports the project as not loaded.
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

      // The editor is given the project even when it is null, so it never keeps one from an
      // earlier path.
      ctlParameters.SetProject(this._project);
    }

    private void ShowIterationParameters()
    {
      var prevPF = MorphUtil.SafeGetTypifiedPathValue(this._prevProjectFileName,
        this.GetProject());
      var pf = MorphUtil.SafeGetTypifiedPathValue(this.ProjectFileName, this.GetProject());

      // Example: the previous path is a.proj and the current one is b.proj, which loaded. The
      // parameters are then rebuilt for b. If b failed to load, or the two paths match ignoring
      // case, the stored parameters are shown.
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
      // The first entry is a placeholder for the default result table; UseDefaultResultTable
      // treats index 0 as that choice.
      var defaultTable = new Table(ResourceStrings.Lookup(1419643091));
      var tables = new List<Table>() { defaultTable };

      // Without a loaded project a saved name can't be matched, so it is shown as a pending new
      // table.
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
      // Example: ResultTableName is "Totals" and the project has no table with that key. The list
      // becomes the placeholder plus the project's tables, and "Totals" starts as a new table.
      if (!string.IsNullOrEmpty(CastedTransformation.ResultTableName))
      {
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

      // With neither a name nor the default flag, the combo preselects the project's own result
      // table, or else the table picked by CollectionChecks.First.
      rt = this._project.ResultTable == null ? CollectionChecks.First(this._project.Tables) : this._project.ResultTable.Value;
      cboResultTable.LoadTables(tables, rt, null, defaultTable);
    }

    private void PreValidate()
    {
      // onscreen validations
      this.lblPrevalidation1.Text = null;

      // only 1 table and other table name is empty
      if (this.GetProject().Tables.Count == 1 && string.IsNullOrEmpty(this.CastedTransformation.OtherTableName))
        this.lblPrevalidation1.Text = ResourceStrings.Lookup(1419644155);
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation1.Text), this.lblPrevalidation1);

      // An empty path counts as loaded, so this warning appears only when a given path failed to
      // read.
      var isProjectLoaded = this._project != null || string.IsNullOrEmpty(this.ProjectFileName.Value);

      this.lblPrevalidation2.Text = string.Empty;
      // Only one message is shown. Both problems together come first, then an uncalculated first
      // input, then an unloaded project.
      if (!isProjectLoaded && !this.GetAction().IsFirstInputCalculated)
        this.lblPrevalidation2.Text = ResourceStrings.Lookup(1419699992);
      else if (!this.GetAction().IsFirstInputCalculated)
        this.lblPrevalidation2.Text = ResourceStrings.Lookup(1419699214);
      else if (!isProjectLoaded)
        this.lblPrevalidation2.Text = ResourceStrings.Lookup(1419643107);

      WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation2.Text), this.lblPrevalidation2);

      // The add button and column tooltips depend on the project and input state just evaluated.
      ctlParameters.UpdateAddEnabled();

      GetContext().NotifyColumnTransformationUpdateToolTips();
    }

    private void ctlProjectFileName_ValueOrTypeChanged(object sender, EventArgs e)
    {
      // Re-entering the path of the project already loaded does nothing, so the file is not reread
      // and the parameters are not reset.
      if (this._project != null)
      {
        var fileName = MorphUtil.SafeGetTypifiedPathValue(this.ProjectFileName, this.GetProject());
        if (StringUtil.AreStringsEqualCaseInsensitive(this._project.FilePath, fileName))
          return;
      }

      // The steps run in the same order as in ShowPropertiesOverride. The previous path is updated
      // last, so ShowIterationParameters still sees the old path and rebuilds the parameters for
      // the new project.
      LoadProject(this.ProjectFileName);
      PreValidate();
      InitializeResultTableComboBox();
      ShowIterationParameters();
      _prevProjectFileName = this.ProjectFileName.Clone();
    }

    private void OpenProject()
    {
      try
      {
        var projFileName = MorphUtil.GetTypifiedPathValue(this.ProjectFileName, this.GetProject());
        // A missing file becomes an exception so that it is reported through the same error
        // message as any other open failure.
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
      // The result-table label and combo are visible only when the second mode is selected.
      WpfUtil.SetVisibility(this.rsIterationMode.SelectedIndex == 1, this.tbResultTable, this.cboResultTable);
      GetContext().NotifyColumnTransformationUpdateToolTips();
    }

    #region helper properites
    private Table OtherTable
    {
      get
      {
        return cboOtherTable.GetSelectedTable();
      }
    }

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
        // The enum is cast straight from the selected index, so the order of options in the
        // selector must match the IterationMode values.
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
    #endregion
  }
}
