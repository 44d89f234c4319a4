using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Logging;
using Morph.CSContracts.PdfReporting;
using ReportImage = Morph.CSContracts.Reporting.ReportImage;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.PdfReporting;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea.Sidebar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Views;

namespace Morph.Workflow.ModuleBar
{
  /// <summary>
  /// This control presents the modules in a collapsible bar of module controls.
  /// The modules are those of the <see cref="Morph.CSContracts.Project"/> that is loaded into
  /// <see cref="Morph.Workflow.WorkArea.WorkAreaControl"/> to which this control is attached.
  /// </summary>
  internal partial class ModuleBarControl : UserControl
  {
    /// <summary>
    /// A string constant containing the name of the command to rename a module.
    /// This name is used to retrieve command binding information for this command
    /// from the resource dictionaries.
    /// </summary>
    public const string RenameCommandName = "Rename";

    /// <summary>
    /// A string constant containing the name of the command to clone a module.
    /// This name is used to retrieve command binding information for this command
    /// from the resource dictionaries.
    /// </summary>
    public const string CloneCommandName = "Clone";

    /// <summary>
    /// A string constant containing the name of the command to copy a module
    /// to the clipboard.
    /// This name is used to retrieve command binding information for this command
    /// from the resource dictionaries.
    /// </summary>
    public const string CopyCommandName = "Copy";

    /// <summary>
    /// A string constant containing the name of the command to paste a module
    /// from the clipboard.
    /// This name is used to retrieve command binding information for this command
    /// from the resource dictionaries.
    /// </summary>
    public const string PasteCommandName = "Paste";

    /// <summary>
    /// A string constant containing the name of the command to set the start module.
    /// This name is used to retrieve command binding information for this command
    /// from the resource dictionaries.
    /// </summary>
    public const string SetStartModuleCommandName = "SetStartModule";

    /// <summary>
    /// A string constant containing the name of the command to remove the
    /// selected module.
    /// This name is used to retrieve command binding information for this command
    /// from the resource dictionaries.
    /// </summary>
    public const string RemoveCommandName = "Remove";

    /// <summary>
    /// A string constant containing the name of the command to add a module.
    /// This name is used to retrieve command binding information for this command
    /// from the resource dictionaries.
    /// </summary>
    public const string AddModuleCommandName = "AddModule";

    /// <summary>
    /// A string constant containing the name of the command to change the order
    /// of the modules in the project. 
    /// This name is used to retrieve command binding information for this command
    /// from the resource dictionaries.
    /// </summary>
    public const string ReorderCommandName = "Reorder";

    /// <summary>
    /// One tab control per module, created when the module is first loaded and reused on later
    /// selections. Entries leave only when their module is removed or the project changes.
    /// </summary>
    private readonly Dictionary<Module, GroupTabControl> _tabControls = [];

    private bool _isExpanded;

    private Project _project;

    private ContextMenu _cmnuModule;

    private MenuItem _mnuModuleRename;

    private MenuItem _mnuModuleClone;

    private MenuItem _mnuModuleCopy;

    private MenuItem _mnuModulePaste;

    private MenuItem _mnuModuleStart;

    private MenuItem _mnuModuleRemove;

    public ShortcutManager CommandManager = new();

    public ModuleBarControl()
    {
      InitializeComponent();

      // The menu items must be looked up before InitializeCommands registers them.
      InitializeModuleContextMenu();

      InitializeCommands();

      scrollViewer.ScrollToHome();
    }

    public event EventHandler Expanded;

    public event EventHandler Collapsed;

    public WorkArea.WorkAreaControl WorkArea { get; set; }

    public WorkflowAppControl AppControl => WorkArea?.AppControl;

    /// <summary>
    /// This is the item the context menu was opened on. It is null once the menu closes, because
    /// cmnuModule_Closed clears PlacementTarget.
    /// </summary>
    public ModuleBarItem CurrentItem => _cmnuModule.PlacementTarget as ModuleBarItem;

    /// <summary>
    /// Rebuilds one item per module, in project order. Every item shares the single context menu.
    /// </summary>
    public void Refresh()
    {
      // remove controls
      pnlModules.Children.Clear();

      // insert controls
      foreach (Module module in Project.Modules)
      {
        // Add a module control for each module in the Project
        var moduleControl = new ModuleBarItem(module, this, _cmnuModule);

        pnlModules.Children.Add(moduleControl);
      }

      // update commands
      UpdateCommands();
    }

    /// <summary>
    /// Adds a new module and refreshes the <see cref="ModuleBarControl"/>
    /// so that the new module is added to the tab panel. 
    /// </summary>
    public void AddModule()
    {
      AddModule(true);

      btnAdd.BringIntoView();
    }

    /// <summary>
    /// Create a new module and selects it
    /// Add the module to <see cref="ModuleBarControl"/> to appear in the tab panel
    /// and select it in the <see cref="Project.Modules"/> list.
    /// </summary>
    /// <returns>the new <see cref="Module"/> that was added.</returns>
    public Module AddModule(bool select)
    {
      try
      {
        var module = new Module(Project.GetNewModuleName());

        Loggers.Ui.Debug("AddModule: {Name}", module.Name);

        AddModule(module, -1, select);

        // The action is recorded with index -1, matching the append done above.
        UndoRedoManager.Push(new ModuleToggleAction(module, -1));

        IsExpanded = true;

        // A second refresh after expanding, so the new item is laid out before it is brought into
        // view.
        Refresh();

        if (select)
        {
          SelectedItem?.BringIntoView();
        }

        return module;
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, "An Exception occurred in Morph when trying to create a new module.", null);
        // Callers get null when creation failed; the exception is already reported.
        return null;
      }
    }

    /// <summary>
    /// Add a new module and selects it
    /// Add the module to <see cref="ModuleBarControl"/> to appear in the tab panel
    /// and select it in the <see cref="Project.Modules"/> list.
    /// </summary>
    /// <param name="module">the <see cref="Morph.CSContracts.Module"/> to add.</param>
    /// <param name="index"></param>
    /// <param name="select"></param>
    public void AddModule(Module module, int index = -1, bool select = true)
    {
      // An index of -1, or one past the last module, appends. With 3 modules, index 3 or 5
      // appends, and index 1 inserts before the second module.
      if (index == -1 || index > Project.Modules.Count - 1)
      {
        // add to end of the list of modules
        Project.Modules.Add(module);
      }
      else
      {
        Project.Modules.Insert(index, module);
      }

      // Set on every added module so that the next SelectModule away from it invalidates the
      // outputs of the other modules.
      module.CallersRequireRecalculation = true;

      // refresh view
      Refresh();

      if (select)
      {
        Project.SelectedModule = module;
        SelectModule(module);
      }

      UpdateCommands();
    }

    public bool CanRemoveModule(Module module)
    {
      // do not remove null or Project.StartModule
      return module != null && module != Project.StartModule;
    }

    public void RemoveModule()
    {
      // do not remove null or Project.StartModule

      Module module = Project.SelectedModule;

      if (!CanRemoveModule(module))
      {
        return;
      }

      try
      {
        Loggers.Ui.Debug("RemoveModule: {Name}", module.Name);

        // The position is captured before removal so undo can reinsert the module where it was.
        int index = Project.Modules.IndexOf(module);

        RemoveModule(module);

        UndoRedoManager.Push(new ModuleToggle(module, index));

        Refresh();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, "An Exception occurred in Morph.", null);
      }
    }

    public void RemoveModule(Module module)
    {
      // remove the module
      Project.Modules.Remove(module);

      // set the start module to the selected module
      Project.SelectedModule = Project.StartModule;

      TableActions.InvalidateAllOutputs(module);
      TableActions.InvalidateOtherModules(module);

      // refresh
      Refresh();

      // select project start module
      SelectModule(Project.SelectedModule);

      // remove tab control
      if (_tabControls.ContainsKey(module))
      {
        _tabControls.Remove(module);
      }

      UpdateCommands();
    }

    #region Rename Module

    public bool RenameModule(string newName)
    {
      try
      {
        Module module = Project.SelectedModule;

        // check new name
        if (string.IsNullOrWhiteSpace(newName))
        {
          // When a dialog is already open, the error is not shown, but the rename is still
          // refused.
          if (!MessageDialogs.GetDialogOpen())
          {
            MessageDialogs.ShowError("The name cannot be empty.", this);
          }

          return false;
        }

        if (!ValidationUtil.IsValidModuleName(newName))
        {
          if (!MessageDialogs.GetDialogOpen())
          {
            MessageDialogs.ShowError("Please enter a valid name.", this);
          }

          return false;
        }

        // if another different module with same name
        var existingModule = Project.Modules.FindByKey(newName);

        // Renaming a module to its own current name passes, because the match is the module
        // itself.
        if (existingModule != null && existingModule != module)
        {
          if (!MessageDialogs.GetDialogOpen())
          {
            MessageDialogs.ShowError("A module with this name already exists.", this);
          }

          return false;
        }

        Loggers.Ui.Debug("RenameModule: {Name} > {NewName}", module.Name, newName);

        // Pushed before the rename, while module.Name still holds the old name that undo restores.
        UndoRedoManager.Push(new RenameModuleCommand(module, module.Name, newName));

        RenameModule(module, newName);

        AppControl.ShowStatus(false);

        return true;
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, "An Exception occurred in Morph.", null);
        return false;
      }
    }

    public void RenameModule(Module module, string newName)
    {
      string oldName = module.Name;

      // Runs while the module still carries its old name.
      TableActions.InvalidateOtherModules(module);

      // * note that the module name is also the key in the project collection
      Project.Modules.ChangeKey(module, newName);

      // rename in collections
      module.Name = newName;

      // Calls in other modules are retargeted only when their module name is a constant equal to
      // the old name. Non-constant names, and calls inside the renamed module itself, are left
      // unchanged.
      foreach (var calledModule in Project.Modules.Except(new[] { module }))
      {
        foreach (var call in calledModule.Actions.OfType<IProgramUnitCaller>())
        {
          if (call.CallableUnitDefinition.ModuleName.Type == TypifiedTextType.Constant
              && call.CallableUnitDefinition.ModuleName.Value == oldName)
          {
            call.CallableUnitDefinition.ModuleName.Value = newName;
          }
        }
      }
      Refresh();
    }

    #endregion Rename Module

    public bool CanSetStartModuleFlag(Module module)
    {
      // do not select a null module or the Project.StartModule
      return module != null && module != Project.StartModule;
    }

    public void SetStartModuleFlag()
    {
      // do not select a null module or the Project.StartModule

      Module module = Project.SelectedModule;

      if (!CanSetStartModuleFlag(module))
      {
        return;
      }

      try
      {
        if (Project.StartModule == module)
        {
          return;
        }

        Loggers.Ui.Debug("SetStartModuleFlag: {Name}", module.Name);

        // Pushed before the change, so the command captures the previous start module.
        UndoRedoManager.Push(new StartModuleCommand(module, Project.StartModule));

        SetStartModuleFlag(module);
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, "An Exception occurred in Morph when trying to set the start module.", null);
      }
    }

    public void SetStartModuleFlag(Module module)
    {
      Project.StartModule = module;
      Refresh();
    }

    public void SelectModule(Module module)
    {
      // The call returns early only when the module is already selected and its cached tab control
      // is showing. A selected module whose tabs are not shown is still loaded.
      if (Project.SelectedModule == module)
      {
        if (_tabControls.ContainsKey(module) && WorkArea.TabControl == _tabControls[module])
        {
          return;
        }
      }

      // switch to default modus
      AppControl.SwitchFromExtensionsMode();

      // The flag is read from the module being left, before SelectedModule is switched. It is
      // cleared once here, so other modules are invalidated only once per change. Their overlays
      // are refreshed after the new module is shown.
      bool calledActionsWereUpdated = Project.SelectedModule.CallersRequireRecalculation;

      // if was changed from callable modules
      // then update module actions in calling modules
      if (calledActionsWereUpdated)
      {
        // invalidate the outputs of the other modules
        TableActions.InvalidateOtherModules(Project.SelectedModule);
        Project.SelectedModule.CallersRequireRecalculation = false;
      }

      Project.SelectedModule = module;

      // A cached tab control is reused here, so AutoRun must be started in this branch. LoadModule
      // starts AutoRun itself.
      if (_tabControls.TryGetValue(module, out GroupTabControl tabControl))
      {
        WorkArea.TabControl = tabControl;
        WorkArea.RefreshTableControls();
        if (module.AutoRun)
        {
          RunController.RunOnMainWindowThread();
        }
      }
      else
      {
        LoadModule();
      }

      // show default modus
      WorkArea.SwitchFromAnalysisMode();
      WorkArea.RefreshDiagram();

      // switch sidebar to panel
      WorkArea.SideBar.ShowDefaultPanel();

      AppControl.UpdateCommands();
      AppControl.ShowStatus(true);

      if (calledActionsWereUpdated)
      {
        WorkArea.UpdateActionOverlays();
        WorkArea.RefreshTableControls();
        WorkArea.RefreshExtensions();
      }

      // update tool windows
      WorkArea.UpdateSelectionBar(WorkArea.SelectedTableControl);
      AppControl.ToolWindowManager.RefreshToolWindows();

      // must do this after loading the module
      Items.ForEach(i => i.UpdateVisuals());

      // and select
      SelectedItem.BringIntoView();
    }

    public bool CanSelectNextModule =>
      !WorkArea.SideBar.GetEditingFromModuleMode()
        && !WorkArea.AnalysisMode;

    public void SelectNextModule()
    {
      if (!CanSelectNextModule)
      {
        return;
      }

      int i = Project.Modules.IndexOf(Project.SelectedModule);

      // On the last module this does nothing; there is no wrap-around.
      if (i == Project.Modules.Count - 1)
      {
        return;
      }

      var result = WorkArea.SideBar.EnsureDefaultModuleMode(false);

      // Only an explicit false from the side bar cancels the move. A null result lets it go ahead.
      if (!result.GetValueOrDefault() && result.HasValue)
      {
        return;
      }

      SelectModule(Project.Modules[i + 1]);

      Refresh();
    }

    public bool CanSelectPreviousModule =>
      !WorkArea.SideBar.GetEditingFromModuleMode()
        && !WorkArea.AnalysisMode;

    public void SelectPreviousModule()
    {
      if (!CanSelectPreviousModule)
      {
        return;
      }

      int i = Project.Modules.IndexOf(Project.SelectedModule);

      // On the first module this does nothing; there is no wrap-around.
      if (i == 0)
      {
        return;
      }

      var result = WorkArea.SideBar.EnsureDefaultModuleMode(false);

      if (!result.GetValueOrDefault() && result.HasValue)
      {
        return;
      }

      SelectModule(Project.Modules[i - 1]);

      Refresh();
    }

    private List<ModuleBarItem> Items => pnlModules.Children.OfType<ModuleBarItem>().ToList();

    private ModuleBarItem SelectedItem => Items.SingleOrDefault(obj => obj.GetModule() == Project.SelectedModule);

    public GroupTabControl TabControl => _tabControls[Project.SelectedModule];

    public Module Module => Project.SelectedModule;

    public Project Project
    {
      get => _project;
      set
      {
        // Assigning the same project does nothing. Otherwise the old project's outputs are
        // invalidated and all cached tab controls are dropped before the new project's selected
        // module is loaded.
        if (_project != value)
        {
          if (_project != null)
          {
            foreach (Module module in _project.Modules)
            {
              TableActions.InvalidateAllOutputs(module);
            }
          }
          _tabControls.Clear();
          _project = value;
          Refresh();
          LoadModule();
        }
      }
    }

    private void LoadModule()
    {
      // let the user know, morph is doing something
      Mouse.OverrideCursor = Cursors.Wait;

      // rebuild tabs in the form
      if (!_tabControls.ContainsKey(Module))
      {
        var newTabControl = new GroupTabControl(WorkArea);
        _tabControls.Add(Module, newTabControl);
      }

      TabControl.LoadGroups(Module.Groups);

      // The module's remembered group is reopened; without one, the first tab is shown.
      if (Module.SelectedGroup != null)
      {
        TabControl.ActivateTab(Module.SelectedGroup.Name);
      }
      else
      {
        TabControl.SelectedIndex = 0;
      }

      // tab control
      WorkArea.TabControl = TabControl;
      ModuleOverviewControl.SelectedTabIndex = 0;

      ReportOverviewControl.SelectedTabIndex = 0;

      WorkArea.SideBar.SelectDefaultTab();

      WorkArea.RefreshTableControls();

      WorkArea.CreateConnectors();

      WorkArea.ShowResultTableFlag();

      // reset the cursor
      Mouse.OverrideCursor = null;

      // setup evaluation of module in current ui to be able to show parameters in the tables
      Engine.Parameters.EvaluateInModule(Module);

      // validate the action properties of the module
      MorphUtil.ValidateActionProperties(Module);

      if (Module.AutoRun)
      {
        RunController.RunOnMainWindowThread();
      }
    }

    public void ImportModule()
    {
      const string title = "Select a Morph project to import";

      var fileName = FileDialogService.ShowOpenFile(title, Morph.Properties.Resources.CFG_ProjectFileExtension, Morph.Properties.Resources.SFILTER_PROJECT_FILE, null, true, Window.GetWindow(this));

      if (string.IsNullOrEmpty(fileName))
      {
        return;
      }

      Project newProject;

      try
      {
        Mouse.OverrideCursor = Cursors.Wait;

        newProject = new Project();

        newProject.ReadFile(fileName, true);

        Mouse.OverrideCursor = null;
      }
      catch (Exception exception)
      {
        Mouse.OverrideCursor = null;

        MessageDialogs.ShowError("An error occurred while loading the project file." + Environment.NewLine + exception.Message, this);
        return;
      }

      try
      {
        List<string> selectedModuleNames;

        // select modules to be imported
        if (newProject.Modules.Count == 1)
        {
          selectedModuleNames = [newProject.Modules[0].Name];
        }
        else
        {
          // ask the user to select modules
          selectedModuleNames = [];

          if (!StringListPickerWindow.ShowPicker(newProject.Modules.Names.ToList(), ref selectedModuleNames, "Modules", title, true, true, false, Window.GetWindow(this)))
          {
            // Cancelling the picker imports nothing and records no undo entry.
            return;
          }
        }

        // log the selected module names
        LogHelpers.LogNames(fileName, selectedModuleNames);

        var modules = new List<Module>();

        foreach (string name in selectedModuleNames)
        {
          var module = newProject.Modules.FindByKey(name);

          // Names are made unique against the current project. Each module is added before the
          // next is named, so two imports with the same name get distinct names.
          module.Name = ContractsUtil.GetUniqueName(module.Name, Project.Modules.Names, false);

          // The module is moved from the loaded file's project to this one.
          module.Project = Project;

          module.Note = StringUtil.AppendIfNotEmpty(module.Note, "Module was imported");
          module.Note += Environment.NewLine + "File: " + fileName;

          // add module to Project in ModuleBar
          AddModule(module);

          modules.Add(module);
        }

        // All imported modules share one undo entry, so a single undo removes the whole import.
        UndoRedoManager.Push(new ModuleMembershipCommand(modules));

      }
      catch (Exception exception)
      {
        Loggers.Ui.Error(exception, "An error occurred while loading the project file: {FilePath}.", fileName);
        MessageDialogs.ShowError("An error occurred while loading the project file." + Environment.NewLine + exception.Message, this);
      }
    }

    /// <summary>
    /// Reordering needs at least two modules.
    /// </summary>
    private bool CanReorderModules => Project.Modules.Count > 1;

    private void ReorderModules()
    {
      // The dialog works on a copy, so cancelling or leaving the order unchanged leaves the
      // project untouched.
      var newModules = new ModuleCollection(Project, Project.Modules);

      ListReorderDialog<Module>.Show(
        newModules,
        "Reorder Modules",
        null,
        "Drag the modules in the list to change their order.",
        GetImageForReorderDialog,
        GetImageToolTipForReorderDialog,
        Window.GetWindow(this));

      // The order is applied and recorded only when it differs from the current one.
      bool changed = !newModules.SequenceEqual(Project.Modules);

      if (changed)
      {
        Loggers.Ui.Debug("Drag the modules in the list to change their order.");

        // Pushed before the assignment, so the command still sees the old order.
        UndoRedoManager.Push(new ModuleMoveCommand(Project, Project.Modules, newModules));

        Project.Modules = newModules;

        Refresh();
      }
    }

    /// <summary>
    /// Only the start module gets a marker in the dialog.
    /// </summary>
    private ImageSource GetImageForReorderDialog(Module module)
    {
      if (module != Project.StartModule)
      {
        return null;
      }

      return ResourceLoader.GetImage("/Images/StartModule16.png");
    }

    private string GetImageToolTipForReorderDialog(Module module)
    {
      if (module != Project.StartModule)
      {
        return null;
      }

      return "StartModule";
    }

    public void CopySelectedModule()
    {
      if (Module == null)
      {
        return;
      }

      try
      {
        string xml = CopyModule(Module);

        // save xml as data
        ClipboardHelper.Copy(ModuleSchema.SerializableFormat, xml, Window.GetWindow(this));
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, "An Exception occurred in Morph when trying to copy the module.", null);
      }
    }

    public bool CanPasteModule
    {
      get
      {
        return Clipboard.ContainsData(ModuleSchema.SerializableFormat);
      }
    }

    public void PasteModule(Module afterModule)
    {
      if (!CanPasteModule)
      {
        return;
      }

      try
      {
        Loggers.Ui.Debug("PasteModule " + afterModule.Name);

        var clipboardData = Clipboard.GetData(ModuleSchema.SerializableFormat);

        // The paste goes directly after afterModule. If that module is at position 2, the new one
        // lands at 3. After the last module, the index equals Count, and AddModule appends.
        int index = Project.Modules.IndexOf(afterModule) + 1;

        Module module = PasteModule(clipboardData.ToString(), index);

        UndoRedoManager.Push(new ModuleDescriptionItem(module, index));

        SelectModule(module);
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, "An Exception occurred in Morph when trying to paste the module.", null);
      }
    }

    public void CloneSelectedModule()
    {
      if (Module == null)
      {
        return;
      }

      try
      {
        Loggers.Ui.Debug("CloneModule {Name}", Module.Name);

        // Cloning makes the same XML round trip as copy and paste, but bypasses the clipboard, so
        // the clipboard contents stay as they were.
        string xml = CopyModule(Module);

        int index = Project.Modules.IndexOf(Module) + 1;

        var module = PasteModule(xml, index);

        UndoRedoManager.Push(new ModuleItem(module, index));

        SelectModule(module);
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, "An Exception occurred in Morph when trying to clone the module.", null);
      }
    }

    private string CopyModule(Module module)
    {
      // Image bytes are written into SerializedImage on the source module itself, so that they are
      // included in the XML. PasteModule decodes them again. For example, 3 bytes become 4 Base64
      // characters.
      foreach (var page in module.Report.Pages)
      {
        foreach (var image in page.ReportObjects.OfType<ReportImage>())
        {
          if (image.ImageData != null)
          {
            image.SerializedImage = Convert.ToBase64String(image.ImageData);
          }
        }
      }

#pragma warning disable S1075 // URIs should not be hardcoded
      const string uri = "http://schemas.torrenia.com/Module.xsd";
#pragma warning restore S1075 // URIs should not be hardcoded

      var doc = new XDocument();

      doc.Add(module.Save(uri));

      return doc.ToString();
    }

    private Module PasteModule(string data, int index)
    {
      // get module
      XDocument doc = XDocument.Parse(data);
      // The module is read from the XML into a fresh instance, so it shares no objects with the
      // copied module.
      var module = new Module();
      module.Read(doc.Root);

      // make sure name is unique in current project
      module.Name = ContractsUtil.GetUniqueName(module.Name, Project.Modules.Names, false);

      // assign it to current project => to be able to use it for validation of resultname
      module.Project = Project;

      // relink tables and reset state ids, because we copied them from another project
      foreach (var group in module.Groups)
      {
        foreach (var table in group.Tables)
        {
          foreach (var action in table.Actions)
          {
            // reestablish table link where table filters exist
            if (action is DeriveTableAction deriveSmallTableAction)
            {
              // Table links are resolved by name within the pasted module, not the project.
              deriveSmallTableAction.SourceTable = module.Tables.FindByKey(deriveSmallTableAction.SourceTableName);
            }
            else
            {
              // case: setoperation etc

              if (action.InputCount == 2)
              {
                action.SecondTable = module.Tables.FindByKey(action.SecondTableName);
              }
            }

            // reset stateid
            if (action is IActionWithExternalState actionWithState)
            {
              // State ids are reset so the pasted module does not share external state with the
              // module it came from.
              actionWithState.ResetStateId();
            }

            action.ValidateProperties();
          }
        }
      }

      // read the references of the report tables
      foreach (var reportTable in module.Report.ReportTables)
      {
        reportTable.ReadReferences(true);
      }

      // deserialize images
      foreach (var page in module.Report.Pages)
      {
        foreach (var image in page.ReportObjects.OfType<ReportImage>())
        {
          if (!string.IsNullOrEmpty(image.SerializedImage))
          {
            image.ImageData = Convert.FromBase64String(image.SerializedImage);
          }
        }
      }

      // add to current project
      AddModule(module, index);

      return module;
    }

    public bool IsExpanded
    {
      get => _isExpanded;
      // Setting this property never raises Expanded or Collapsed; only the toggle handlers do. So
      // AddModule opening the bar stays silent.
      set
      {
        _isExpanded = value;

        // The toggle is written only when its state differs. When the toggle's own handlers set
        // this property, nothing is written back to it.
        if (ctlExpand.GetIsExpanded() != value)
        {
          ctlExpand.SetIsExpanded(value);
        }

        WpfUtil.SetVisibility(_isExpanded, grdHeader, scrollViewer);
      }
    }

    private void ctlExpand_Expanded(object sender, EventArgs e)
    {
      IsExpanded = true;
      OnExpanded();
    }

    private void ctlExpand_Collapsed(object sender, EventArgs e)
    {
      IsExpanded = false;
      OnCollapsed();
    }

    private void InitializeModuleContextMenu()
    {
      // get a static resource from the user control resource dictionary
      _cmnuModule = (ContextMenu)FindResource("cmnuModule");

      _mnuModuleRename = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuModule, "mnuModuleRename");

      _mnuModuleClone = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuModule, "mnuModuleClone");

      _mnuModuleCopy = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuModule, "mnuModuleCopy");

      _mnuModulePaste = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuModule, "mnuModulePaste");

      _mnuModuleStart = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuModule, "mnuModuleStart");

      _mnuModuleRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuModule, "mnuModuleRemove");
    }

    /// <summary>
    /// Refreshes command availability each time the menu opens, so Paste follows the current
    /// clipboard.
    /// </summary>
    private void cmnuModule_Opened(object sender, RoutedEventArgs e)
    {
      UpdateCommands();
    }

    private void cmnuModule_Closed(object sender, RoutedEventArgs e)
    {
      // Clearing the target makes CurrentItem null again once the menu closes.
      _cmnuModule.PlacementTarget = null;
      _cmnuModule.Placement = PlacementMode.Mouse;
    }

    #region Commands

    private void InitializeCommands()
    {
      CommandManager.Reset();

      CommandManager.Register(RenameCommandName, _mnuModuleRename, null);
      CommandManager.Register(CloneCommandName, _mnuModuleClone, null);
      CommandManager.Register(CopyCommandName, _mnuModuleCopy, null);
      CommandManager.Register(PasteCommandName, _mnuModulePaste, null);
      CommandManager.Register(SetStartModuleCommandName, _mnuModuleStart, null);
      CommandManager.Register(RemoveCommandName, _mnuModuleRemove, null);
      CommandManager.Register(AddModuleCommandName, btnAdd, null);
      CommandManager.Register(ReorderCommandName, btnReorder, null);

      // Commands that need no extra check are always reported as available.
      CommandManager.SetHostElement(this);
      CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
      CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));
    }

    public void UpdateCommands()
    {
      CommandManager.RequestAll();
    }

    private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
    {
      switch (e.GetMessage())
      {
        // Commands that relate to menu items

        case RenameCommandName:
        case CloneCommandName:
        case CopyCommandName:
        case AddModuleCommandName:
          e.SetIsHandled(true);
          break;

        // Commands for which we need to do additional checks

        case PasteCommandName:
          e.SetIsHandled(CanPasteModule);
          break;

        // Availability is judged from the item under the context menu, not the selected module.
        // With the menu closed, CurrentItem is null, so Set Start and Remove report as
        // unavailable.
        case SetStartModuleCommandName:
          e.SetIsHandled(CanSetStartModuleFlag(CurrentItem?.GetModule()));
          break;

        case RemoveCommandName:
          e.SetIsHandled(CanRemoveModule(CurrentItem?.GetModule()));
          break;

        case ReorderCommandName:
          e.SetIsHandled(CanReorderModules);
          break;

        default:
          e.SetIsHandled(true);
          break;
      }
    }

    private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
    {
      switch (e.GetName())
      {
        // Commands that relate to menu items

        case RenameCommandName:
          SelectedItem?.BeginRename();
          break;

        case CloneCommandName:
          CloneSelectedModule();
          break;

        case CopyCommandName:
          CopySelectedModule();
          break;

        case PasteCommandName:
          PasteModule(Module);
          break;

        case SetStartModuleCommandName:
          SetStartModuleFlag();
          break;

        case RemoveCommandName:
          RemoveModule();
          break;

        case AddModuleCommandName:
          AddModule();
          break;

        case ReorderCommandName:
          ReorderModules();
          break;
      }
    }

    #endregion Commands

    /// <inheritdoc cref="Expanded" />
    protected virtual void OnExpanded()
    {
      Expanded?.Invoke(this, EventArgs.Empty);
    }

    /// <inheritdoc cref="Collapsed" />
    protected virtual void OnCollapsed()
    {
      Collapsed?.Invoke(this, EventArgs.Empty);
    }
  }
}
