/*
 * Hosts the editor for a table iteration action: it validates the settings, shows the iteration
 * dataset one row at a time in a paged grid, and runs the resolved module for the selected row.
 * LoadModule is the entry point and stores the settings that later methods read, so it must run
 * before UpdateControls or any button handler. A non-empty StatusText replaces the result area,
 * and ShowStatus is the only place that sets it. Run and ApplyParameters share one parameter
 * mapping: each call parameter is filled from a field of the current row, from a global module
 * parameter, or from its own value. Run executes through a RunSessionCoordinator kept in a field
 * so CancelRun can stop it, and ShowResultEvents routes its errors, warnings and result table into
 * the tabs.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views;

internal sealed partial class ModuleControl : UserControl, IActionEditor
{
    /// <summary>
    /// Assigned only in LoadModule; UpdateControls, BuildDataset, ApplyParameters and Run all read
    /// it.
    /// </summary>
    private TableIterationSettings settings;
    /// <summary>
    /// Rows shown in PagedGrid as built by BuildDataset, and null when the source is not
    /// calculated; field-typed parameters read their cell values from it at
    /// PagedGrid.GetCurrentColumn().
    /// </summary>
    private Dataset dataset;
    /// <summary>
    /// Replaced with a new instance each time Run gets past its setup checks; kept so CancelRun and
    /// the Cancel button can stop the runs it started.
    /// </summary>
    private RunSessionCoordinator runCoordinator;
    /// <summary>
    /// True from the start of Run until its finally block; it drives the Start and Cancel buttons
    /// and lets ShowLoadingAfterDelay skip the placeholder once the run has ended.
    /// </summary>
    private bool isRunning;
    /// <summary>
    /// Created per run for the delayed loading placeholder; CancelRun cancels it so a pending
    /// placeholder does not appear.
    /// </summary>
    private CancellationTokenSource loadingCts;

    public ModuleControl()
    {
        InitializeComponent();
        // Grid selection changes call OnRowSelected, which keeps PageNumber and ResultView in step
        // with the selected row.
        PagedGrid.SetSelectionChangedAction(OnRowSelected);
    }

    public FontSizeSetting TableFontSize
    {
        get
        {
            // Reads back from PagedGrid only, while the setter applies the value to both grids.
            return PagedGrid.GetGridSettings();
        }
        set
        {
            PagedGrid.SetGridSettings(value);
            TableGrid.SetGridSettings(value);
        }
    }

    public void LoadModule(TableIterationSettings iterationSettings)
    {
        settings = iterationSettings;
        // Any run or pending placeholder from earlier settings is cancelled before the view is
        // reset.
        CancelRun();
        ErrorsView.ClearEvents();
        WarningsView.ClearEvents();
        // Clears the run result table so output from the previous settings does not remain.
        TableGrid.LoadDataset(null);
        UpdateControls();
        // ValidateSettings clears the status first, so valid settings start with an empty status
        // and a visible result area.
        if (!ValidateSettings(settings))
        {
            return;
        }
        try
        {
            ResultView.ShowAction(settings);
            if (settings.IsCalculated())
            {
                dataset = BuildDataset(settings);
                PagedGrid.LoadDataset(dataset);
                if (!PagedGrid.CanEditCells())
                {
                    // In read-only mode the first row, index 0, is selected so paging starts at
                    // the beginning.
                    PagedGrid.SelectCell(-1, 0);
                }
                // The upper bound comes from the full source dataset returned by
                // settings.GetDataset().
                PageNumber.Maximum = settings.GetDataset().Dataset.Length;
                ResultView.UpdateFromDataset(dataset, PagedGrid.GetCurrentColumn());
            }
            else
            {
                // Valid settings that are not yet calculated show a status message in place of the
                // grids.
                ShowStatus(ResourceStrings.ResolveString(548619458));
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any other failure while building or loading the dataset becomes the status text,
            // which hides the results grid.
            ShowStatus(ResourceStrings.ResolveString(548619413) + ex.Message);
        }
        finally
        {
            // Runs on every path, including after a status was set, so visibility matches
            // HasStatus.
            UpdateControls();
        }
    }

    public void ShowStatus(string text)
    {
        // Setting a status stops any run and empties both grids and the parameter view so nothing
        // stale stays behind it; passing string.Empty performs the same reset without hiding the
        // results.
        CancelRun();
        ResultView.ClearParameters();
        PagedGrid.ClearGrid();
        TableGrid.ClearGrid();
        // The error and warning tabs stay hidden until ShowResultEvents shows them again.
        WpfUtil.SetVisibility(false, new UIElement[] { ErrorsTab, WarningsTab });
        StatusText.Text = text;
        UpdateControls();
    }

    public void CancelRun()
    {
        // Both are null before the first Run, hence the null-conditional calls.
        loadingCts?.Cancel();
        runCoordinator?.CancelAllRuns();
    }

    private bool ValidateSettings(TableIterationSettings iterationSettings)
    {
        // Resets the view and clears any earlier status before validating.
        ShowStatus(string.Empty);
        ErrorCollection errors = new ErrorCollection();
        iterationSettings.Validate(errors);
        StringBuilder text = new StringBuilder();
        if (!errors.IsSuccess)
        {
            // Each error message becomes its own line, so two errors give two lines of status
            // text.
            foreach (Error error in errors)
            {
                text.AppendLine(error.Message);
            }
            ShowStatus(text.ToString());
        }
        UpdateControls();
        return errors.IsSuccess;
    }

    private void OnRowSelected()
    {
        try
        {
            // GetCurrentColumn is a zero-based row position while PageNumber is one-based: row 0
            // shows page 1.
            PageNumber.Value = PagedGrid.GetCurrentColumn() + 1;
            UpdateControls();
            ResultView.UpdateFromDataset(dataset, PagedGrid.GetCurrentColumn());
        }
        catch (Exception ex)
        {
            // Errors are shown in a dialog rather than rethrown because this runs from the grid's
            // selection callback.
            MessageDialogs.ShowError(ex.Message, Window.GetWindow(this));
        }
    }

    private void UpdateControls()
    {
        // With a status set, only StatusText is visible and the rest of this method is skipped.
        WpfUtil.SetVisibility(!HasStatus(), new UIElement[] { ResultsGrid });
        WpfUtil.SetVisibility(HasStatus(), new UIElement[] { StatusText });
        if (HasStatus())
        {
            return;
        }

        // Paging works only in read-only mode; with 5 rows, index 0 disables Previous and index 4
        // disables Next.
        WpfUtil.EnableControls(!PagedGrid.CanEditCells() && PagedGrid.GetCurrentColumn() > 0, new UIElement[] { PreviousButton });
        WpfUtil.EnableControls(!PagedGrid.CanEditCells() && PagedGrid.GetCurrentColumn() < PagedGrid.GetRowCount() - 1, new UIElement[] { NextButton });
        WpfUtil.EnableControls(!PagedGrid.CanEditCells(), new UIElement[] { PageNumber });
        if (PagedGrid.CanEditCells())
        {
            // In edit mode paging is disabled and the page box is reset to 1.
            PageNumber.Value = 1;
        }

        bool showDebug = ShowsDebugPanel();
        // Layout changes only when the debug row's current height disagrees with the wanted state,
        // so repeated calls leave splitter-resized heights alone.
        if ((showDebug && DebugRow.ActualHeight == 0d) || (!showDebug && DebugRow.ActualHeight > 0d))
        {
            WpfUtil.SetVisibility(showDebug, new UIElement[] { DebugGrid, DebugSplitter });
            // When shown, the debug row takes the remaining space with a minimum of 200 units and
            // the main row is fixed at 400; when hidden, the main row takes all the space.
            DebugRow.MinHeight = showDebug ? 200 : 0;
            DebugRow.Height = showDebug ? new GridLength(1d, GridUnitType.Star) : new GridLength(0d);
            MainRow.Height = !showDebug ? new GridLength(1d, GridUnitType.Star) : new GridLength(400d);
        }

        // Saving needs a run result table in TableGrid.
        WpfUtil.EnableControls(TableGrid.GetDataset() != null, new UIElement[] { OpenFileButton });
        // Writing parameters is offered only when the callable unit is of type Module.
        WpfUtil.EnableControls(settings.GetCallableUnit2().Type == CallableUnitType.Module, new UIElement[] { RunButton });
        WpfUtil.EnableControls(!isRunning, new UIElement[] { StartButton });
        WpfUtil.EnableControls(isRunning, new UIElement[] { CancelButton });
    }

    private bool HasStatus()
    {
        return !string.IsNullOrEmpty(StatusText.Text);
    }

    private void StartButton_Click(object sender, RoutedEventArgs e)
    {
        Run();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Only the coordinator's runs are cancelled here; isRunning is reset by Run's finally
        // block, not here.
        runCoordinator?.CancelAllRuns();
        UpdateControls();
    }

    private void OpenFileButton_Click(object sender, RoutedEventArgs e)
    {
        // Hands the run result table, the project's file path and the owning window to
        // SendSaveDialog.Open.
        SendSaveDialog.Open(TableGrid.GetDataset(), null, null, ResourceStrings.ResolveString(548619353), settings.GetProject().FilePath, Window.GetWindow(this));
    }

    private void PreviousButton_Click(object sender, RoutedEventArgs e)
    {
        // Moves the selection one row back; UpdateControls already disables this button at index
        // 0.
        PagedGrid.SelectCell(-1, PagedGrid.GetCurrentColumn() - 1);
        UpdateControls();
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        // Moves the selection one row forward; UpdateControls disables this button on the last
        // row.
        PagedGrid.SelectCell(-1, PagedGrid.GetCurrentColumn() + 1);
        UpdateControls();
    }

    private void PageNumber_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter converts the one-based page to a zero-based row index, so page 3 selects index 2;
        // the key is marked handled even when no page is entered or no dataset is loaded.
        if (e.Key == Key.Enter)
        {
            int? page = PageNumber.GetValueAsInt();
            if (page.HasValue && PagedGrid != null && PagedGrid.GetDataset() != null)
            {
                PagedGrid.SelectCell(-1, page.Value - 1);
            }
            e.Handled = true;
        }
    }

    private void RunButton_Click(object sender, RoutedEventArgs e)
    {
        // Writes the current row's values into the module's parameters rather than running it.
        ApplyParameters();
    }

    private void SourceSelector_Changed(object sender, StringEventArgs e)
    {
        try
        {
            // A failed build, such as a referenced field missing from the source, shows a dialog
            // and leaves the grid unchanged.
            dataset = BuildDataset(settings);
        }
        catch (Exception ex)
        {
            MessageDialogs.ShowError(ex.Message, Window.GetWindow(this));
            return;
        }
        PagedGrid.LoadDataset(dataset);
        // An empty result while the calculated source has rows gets its own search-text message;
        // otherwise the default search text is restored.
        if (dataset.IsEmpty && settings.IsCalculated() && settings.GetDataset().Dataset.Length > 0)
        {
            PagedGrid.SetSearchText(ResourceStrings.ResolveString(548619388));
        }
        else
        {
            PagedGrid.SetSearchText(GridHostControl.DefaultSearchText);
        }
        UpdateControls();
    }

    private Dataset BuildDataset(TableIterationSettings iterationSettings)
    {
        // Returns null when the source dataset is not calculated.
        if (!MetaDataset.IsCalculated(iterationSettings.GetDataset()))
        {
            return null;
        }
        // SourceSelector index 0 limits the view to fields referenced by parameters; any other
        // index returns the full source dataset.
        if (!ShowReferencedFieldsOnly())
        {
            return iterationSettings.GetDataset().Dataset;
        }

        // Field-typed parameters keep their order and each fills one slot of the new field array,
        // so a field referenced by two parameters appears twice.
        List<CallParameter> fieldParameters = iterationSettings.GetParameters()
            .Where(parameter => parameter.Value.Type == TypifiedTextType.Field)
            .ToList();
        Field[] fields = new Field[fieldParameters.Count];
        for (int i = 0; i < fieldParameters.Count; i++)
        {
            string fieldName = fieldParameters[i].Value.Value;
            FSharpOption<Field> field = iterationSettings.GetDataset().Dataset.FindField(fieldName);
            if (OptionExt.IsSome(field))
            {
                fields[i] = field.Value;
            }
            else
            {
                // Any unresolved field name aborts the whole build with an exception naming that
                // field.
                throw new Exception(ResourceStrings.ResolveString(548625369) + fieldName + ResourceStrings.ResolveString(548625344));
            }
        }
        return new Dataset(fields);
    }

    private bool ShowReferencedFieldsOnly()
    {
        return SourceSelector.SelectedIndex == 0;
    }

    private bool ShowsDebugPanel()
    {
        return settings.GetIterationMode() == IterationMode.Append || settings.GetFailureOption() == IterationFailureOption.Continue;
    }

    private void ApplyParameters()
    {
        try
        {
            // Only a Module takes parameters here; a Project or any other unit returns without a
            // message.
            Module module = settings.ResolveCallableUnit() as Module;
            if (module == null)
            {
                return;
            }
            if (settings.GetUsesTable())
            {
                // The lookup table's dataset is assigned to the module's first InputAction, and a
                // module without one is reported as an error.
                InputAction inputAction = module.Actions.FirstOrDefault(action => action is InputAction) as InputAction;
                if (inputAction == null)
                {
                    throw new Exception(ResourceStrings.ResolveString(548619694) + ContractsUtil.ModuleName(module.Name) + ResourceStrings.ResolveString(548617795));
                }
                inputAction.Dataset = ((MetaDataset)settings.GetLookupTable().Output).Dataset;
            }

            ParameterCollection parameters = settings.ResolveParameters();
            // Values are written into the collection returned by Clone(), and only that collection
            // is passed to ApplyParametersToModule.
            parameters = parameters.Clone();
            foreach (CallParameter callParameter in settings.GetParameters())
            {
                ParameterBase parameter = parameters.GetByName(callParameter.ParameterName)
                    ?? throw new Exception(ResourceStrings.ResolveString(548619586) + callParameter.ParameterName + ResourceStrings.ResolveString(548619622));
                string value;
                // Field values come from the current grid row: with row index 2 selected, the cell
                // at that field's index in row 2 is formatted as General text.
                if (callParameter.Value.Type == TypifiedTextType.Field)
                {
                    int fieldIndex = dataset.GetFieldIndex(callParameter.Value.Value);
                    value = ContractsUtil.GetCellText(ContractsUtil.GetCell(dataset, fieldIndex, PagedGrid.GetCurrentColumn()), ColumnFormat.General, (CultureInfo)null);
                }
                else if (callParameter.Value.Type == TypifiedTextType.Parameter)
                {
                    // Parameter references are resolved against the global module's parameters and
                    // use their evaluated value.
                    value = (Morph.Global.Module.Parameters.GetByName(callParameter.Value.Value)
                        ?? throw new Exception(ResourceStrings.ResolveString(548619586) + callParameter.Value.Value + ResourceStrings.ResolveString(548619525))).EvaluatedValueToString();
                }
                else
                {
                    // Plain values keep the parameter's current value.
                    value = parameter.Value;
                }
                parameter.Value = value;
            }

            // A null result counts as failure because GetValueOrDefault yields false; both
            // outcomes are reported through ShowError with different messages.
            if (ModelParameterUpdater.GetInstance().ApplyParametersToModule(module, parameters).GetValueOrDefault())
            {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548625379) + ContractsUtil.ModuleName(module.Name) + ResourceStrings.ResolveString(548625343), Window.GetWindow(this));
            }
            else
            {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548625317), Window.GetWindow(this));
            }
        }
        catch (Exception ex)
        {
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548625217) + ex.Message, Window.GetWindow(this));
        }
    }

    /// <summary>
    /// async void: exceptions are shown as messages rather than escaping to the dispatcher, and the
    /// finally block still resets isRunning.
    /// </summary>
    private async void Run()
    {
        // Set before any await so the Start button is disabled at once.
        isRunning = true;
        UpdateControls();
        try
        {
            try
            {
                Module module = null;
                object unit = settings.ResolveCallableUnit();
                // A Project contributes its StartModule; the run then uses module.Clone(), so the
                // input dataset assigned below goes onto that result.
                if (unit is Module unitModule)
                {
                    module = unitModule;
                }
                else if (unit is Project project)
                {
                    module = project.StartModule;
                }
                module = module.Clone();

                Table table = null;
                List<Error> errors = new List<Error>();
                List<Warning> warnings = new List<Warning>();
                // With the name check skipped, the target is the module's ResultTable, or else its
                // only table; with no ResultTable and zero or several tables, an error is
                // recorded.
                if (settings.GetSkipNameCheck())
                {
                    table = OptionExt.IsSome(module.ResultTable) ? module.ResultTable.Value : null;
                    if (table == null)
                    {
                        if (module.Tables.Count == 1)
                        {
                            table = module.Tables[0];
                        }
                        else
                        {
                            errors.Add(new Error(ResourceStrings.ResolveString(548619751) + ContractsUtil.ModuleName(module.Name)));
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(settings.GetTargetName()))
                {
                    // Otherwise a non-empty target name is looked up among the module's tables;
                    // with no name, table stays null.
                    table = module.Tables.FindByKey(settings.GetTargetName());
                }

                if (settings.GetUsesTable())
                {
                    InputAction inputAction = module.Actions.FirstOrDefault(action => action is InputAction) as InputAction;
                    if (inputAction == null)
                    {
                        errors.Add(new Error(ResourceStrings.ResolveString(548619694) + ContractsUtil.ModuleName(module.Name) + ResourceStrings.ResolveString(548617795)));
                    }
                    else
                    {
                        inputAction.Dataset = ((MetaDataset)settings.GetLookupTable().Output).Dataset;
                    }
                }

                // Setup errors are shown the same way as run errors and stop the run; the finally
                // block still resets the running state.
                if (!CollectionUtil.IsListNullOrEmpty(errors))
                {
                    ShowResultEvents(errors, warnings);
                    return;
                }

                runCoordinator = new RunSessionCoordinator();
                List<AssignedParameter> assignedParameters = new List<AssignedParameter>();
                ParameterCollection parameters = settings.ResolveParameters();
                // Same mapping as ApplyParameters, but collected as name/value pairs for the run
                // instead of written into a parameter collection.
                foreach (CallParameter callParameter in settings.GetParameters())
                {
                    ParameterBase parameter = parameters.GetByName(callParameter.ParameterName)
                        ?? throw new Exception(ResourceStrings.ResolveString(548619586) + callParameter.ParameterName + ResourceStrings.ResolveString(548619622));
                    string value;
                    if (callParameter.Value.Type == TypifiedTextType.Field)
                    {
                        int fieldIndex = dataset.GetFieldIndex(callParameter.Value.Value);
                        value = ContractsUtil.GetCellText(ContractsUtil.GetCell(dataset, fieldIndex, PagedGrid.GetCurrentColumn()), ColumnFormat.General, (CultureInfo)null);
                    }
                    else if (callParameter.Value.Type == TypifiedTextType.Parameter)
                    {
                        value = (Morph.Global.Module.Parameters.GetByName(callParameter.Value.Value)
                            ?? throw new Exception(ResourceStrings.ResolveString(548619586) + callParameter.Value.Value + ResourceStrings.ResolveString(548619525))).EvaluatedValueToString();
                    }
                    else
                    {
                        value = parameter.Value;
                    }
                    assignedParameters.Add(new AssignedParameter(callParameter.ParameterName, value));
                }

                loadingCts = new CancellationTokenSource();
                // Not awaited: the placeholder appears only if the run is still going after 50 ms,
                // which avoids flicker on quick runs.
                ShowLoadingAfterDelay(loadingCts.Token);
                ValidationResults results = await runCoordinator.ExecuteRunAsync(module, table, assignedParameters.ToArray());
                HideLoading();
                // A run that returns no dataset leaves TableGrid as it was.
                if (results.GetDataset() != null)
                {
                    TableGrid.LoadDataset(results.GetDataset());
                }
                ShowResultEvents(results.GetErrors(), results.GetWarnings());
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Restores the result tabs before the error dialog, so the placeholder is not left
                // behind it.
                HideLoading();
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548619559) + ex.Message, Window.GetWindow(this));
            }
        }
        finally
        {
            // Runs after success, setup errors, cancellation and failures alike, so the buttons
            // return to their idle state.
            isRunning = false;
            HideLoading();
            UpdateControls();
        }
    }

    private void OnOpenProject(object sender, ObjectEventArgs<Tuple<string, string>> e)
    {
        // Passes the event's two strings on to open a project in a new instance.
        Morph.Global.OpenProjectInNewInstance(e.Object.Item1, e.Object.Item2);
    }

    private void OnNavigateToAction(object sender, ObjectEventArgs<ActionBase> e)
    {
        // Forwards the action to the work area for navigation.
        Morph.Global.WorkArea.NavigateToAction(e.Object);
    }

    private void OnSelectModule(object sender, ObjectEventArgs<Module> e)
    {
        // Selects the given module in the workflow's module bar.
        Morph.Global.WorkflowAppControl.ModuleBar.SelectModule(e.Object);
    }

    private void OnOpenModule(object sender, ObjectEventArgs<Tuple<string, InputState>> e)
    {
        // Opens the named module with the supplied input state.
        Morph.Global.WorkflowAppControl.OpenModule(e.Object.Item1, e.Object.Item2);
    }

    private async void ShowLoadingAfterDelay(CancellationToken token)
    {
        try
        {
            await Task.Delay(50, token);
            // Rechecks isRunning because the run may have finished during the delay.
            if (isRunning && !token.IsCancellationRequested)
            {
                WpfUtil.SetVisibility(true, new UIElement[] { ResultPlaceholder });
                WpfUtil.SetVisibility(false, new UIElement[] { ResultTabs });
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
        }
    }

    private void HideLoading()
    {
        // Run can call this more than once per run; each call restores the result tabs and
        // refreshes the controls.
        WpfUtil.SetVisibility(true, new UIElement[] { ResultTabs });
        WpfUtil.SetVisibility(false, new UIElement[] { ResultPlaceholder });
        UpdateControls();
    }

    private void ShowResultEvents(List<Error> errors, List<Warning> warnings)
    {
        bool hasErrors = !CollectionUtil.IsListNullOrEmpty(errors);
        bool hasWarnings = !CollectionUtil.IsListNullOrEmpty(warnings);
        // With no events, both event tabs are hidden and the result tab is shown.
        if (hasErrors | hasWarnings)
        {
            WpfUtil.SetVisibility(hasErrors, new UIElement[] { ErrorsTab });
            WpfUtil.SetVisibility(hasWarnings, new UIElement[] { WarningsTab });
            // Errors hide the result tab; warnings alone keep it visible and selected.
            WpfUtil.SetVisibility(!hasErrors, new UIElement[] { ResultTab });
            if (hasErrors)
            {
                // Errors clear the result table so partial output is not shown beside them.
                TableGrid.LoadDataset(null);
                ErrorsView.SetProject(Morph.Global.Project);
                ErrorsView.SetContextText(Morph.Global.TempPath);
                ErrorsView.ShowEvents(errors);
                // The errors tab header shows the number of errors between two resource strings.
                ErrorsTab.Header = $"{ResourceStrings.ResolveString(548625114)}{errors.Count}{ResourceStrings.ResolveString(548627618)}";
                ResultTabs.SelectedItem = ErrorsTab;
            }
            else
            {
                ResultTabs.SelectedItem = ResultTab;
            }

            if (hasWarnings)
            {
                int warningCount = warnings.Count;
                WarningsView.SetProject(Morph.Global.Project);
                WarningsView.SetContextText(Morph.Global.TempPath);
                // At most 99 warnings are listed; with 130 warnings, 99 are shown and the overflow
                // text reports the other 31.
                WarningsView.ShowEvents(warnings.Take(99));
                // The header count is formatted against the same limit of 99 as the list.
                WarningsTab.Header = ResourceStrings.ResolveString(548625099) + ContractsUtil.FormatNumberWithPlus(warningCount, 99) + ResourceStrings.ResolveString(548627618);
                if (warningCount > 99)
                {
                    OverflowText.Text = $"{ResourceStrings.ResolveString(548625146)}{warningCount - 99}{ResourceStrings.ResolveString(548625133)}";
                    WpfUtil.SetVisibility(true, new UIElement[] { OverflowText });
                }
                else
                {
                    WpfUtil.SetVisibility(false, new UIElement[] { OverflowText });
                }
            }
        }
        else
        {
            WpfUtil.SetVisibility(false, new UIElement[] { ErrorsTab, WarningsTab });
            WpfUtil.SetVisibility(true, new UIElement[] { ResultTab });
            ResultTabs.SelectedItem = ResultTab;
        }
    }
}
