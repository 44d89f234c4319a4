/*
 * Shows the project's modules as a bar of item controls and carries out adding, removing,
 * renaming, reordering, copying, pasting, cloning, importing and selecting modules. Most public
 * actions come in pairs: the outer method checks, logs, pushes an undo record and catches
 * exceptions, and the inner overload only changes Project.Modules and refreshes the bar. The
 * control keeps one ModuleTabControl per module in _tabControls. LoadModule creates a tab the
 * first time a module is shown, and the tab is disposed when the module is removed or the project
 * is replaced. Selecting a module goes through SelectModule, which swaps the work area's tab
 * control and refreshes the dependent tool windows. WorkArea and AppControl need to be assigned
 * before Project, because the Project setter already loads a module into the work area.
 */
using Editors;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Charting;
using Morph.CSContracts.CoreUI;
using Morph.CSContracts.Logging;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Controls.WorkArea;
using Morph.Controls.WorkArea.Sidebar;
using Morph.Engine;
using Morph.PdfReporting;
using Morph.Util;
using Morph.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using System.Xml.Linq;

namespace Morph.Controls.ModuleBar
{
    /// <summary>
    /// Interaction logic for ModuleBarControl.xaml
    /// </summary>
    internal partial class ModuleBarControl : UserControl
    {
        /// <summary>
        /// InitializeModuleContextMenu has to run after InitializeComponent, because it looks up
        /// the cmnuModule resource and its named items. Refresh then hands that one shared menu to
        /// every item control it creates.
        /// </summary>
        public ModuleBarControl()
        {
            InitializeComponent();
            InitializeModuleContextMenu();
            scrollViewer.Init();
        }

        #region Public Properties

        public WorkflowAppControl AppControl { get; set; }

        public WorkAreaControl WorkArea { get; set; }

        #endregion

        #region Refresh

        /// <summary>
        /// Rebuilds every item control from scratch, in Project.Modules order. Old item controls
        /// are discarded rather than updated, so order changes, renames and start-flag changes only
        /// appear after this runs.
        /// </summary>
        public void Refresh()
        {
            pnlModules.Children.Clear();
            foreach (Module module in Project.Modules)
            {
                ModuleItemControl itemCtl = new ModuleItemControl(module, this, _cmnuModule);
                pnlModules.Children.Add(itemCtl);
            }
            SetAvailabilityOfControls();
        }

        #endregion

        #region Add Module

        /// <summary>
        /// Creates a module with a fresh name from the project and appends it. The undo record gets
        /// -1, the same append marker used by the overload below. On any exception the error is
        /// reported and null is returned instead of a module.
        /// </summary>
        public Module AddModule(bool select = true)
        {
            try
            {
                Module module = new Module(Project.GetNewModuleName());
                Loggers.Ui.Debug("Adding model to module bar {0}", module.Name);
                AddModule(module, -1, select);

                // Undo/Redo support
                UndoService.Push(new AddModuleUndo(module, -1));

                // Expanding the bar keeps the new module visible when the bar was collapsed.
                IsExpanded = true;
                Refresh();
                return module;
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "Failed to add model");
                return null;
            }
        }

        /// <summary>
        /// An index of -1, or one past the last position, appends. For example, with 3 modules an
        /// index of 3 or 7 appends, while 1 inserts the module before the current second one.
        /// </summary>
        public void AddModule(Module module, int index = -1, bool select = true)
        {
            if (index == -1 || index > Project.Modules.Count - 1)
            {
                Project.Modules.Add(module);
            }
            else
            {
                Project.Modules.Insert(index, module);
            }
            // Marks the module so that SelectModule detaches and re-evaluates its module
            // dependency handlers once, then clears the flag.
            module.CallersRequireRecalculation = true;
            Refresh();
            // Project.SelectedModule is set before SelectModule is called. As a result, the
            // CallersRequireRecalculation flag that SelectModule processes is the new module's
            // flag, not the previously selected module's. The new module has no tab yet, so
            // SelectModule does not return early and goes on to LoadModule.
            if (select)
            {
                Project.SelectedModule = module;
                SelectModule(module);
            }
            SetAvailabilityOfControls();
        }

        #endregion

        #region Remove Selected Module

        /// <summary>
        /// The start module can never be removed. This check also decides whether the Remove
        /// context menu item is enabled.
        /// </summary>
        public bool CanRemoveModule(Module module)
        {
            return module != Project.StartModule;
        }

        /// <summary>
        /// Acts on Project.SelectedModule. The index is captured before removal so that the undo
        /// record can put the module back at its old position.
        /// </summary>
        public void RemoveModule()
        {
            Module selectedModule = Project.SelectedModule;

            if (!CanRemoveModule(selectedModule))
                return;

            try
            {
                Loggers.Ui.Debug("Remove selected model: {0}", selectedModule.Name);

                int index = Project.Modules.IndexOf(selectedModule);
                RemoveModule(selectedModule);

                // Undo/Redo support
                UndoService.Push(new RemoveModuleUndo(selectedModule, index));

                Refresh();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "Failed to remove selected model");
            }
        }

        #endregion

        #region Remove Module

        /// <summary>
        /// Selection falls back to the start module, which always stays in the project because it
        /// cannot be removed. The removed module's tab is disposed only after SelectModule has
        /// switched the work area to the start module's tab, so the work area is no longer showing
        /// the tab being disposed.
        /// </summary>
        public void RemoveModule(Module module)
        {
            // remove from project
            Project.Modules.Remove(module);
            Project.SelectedModule = Project.StartModule;

            // detach from event handlers
            DataLinkQueries.DetachEventHandlers(module);
            DataLinkQueries.DetachModuleDependencyEventHandlers(module);

            Refresh();

            // select next module
            SelectModule(Project.SelectedModule);

            // Only modules that were displayed at least once have a tab to dispose.
            if (_tabControls.ContainsKey(module))
            {
                _tabControls[module].Dispose();
                _tabControls.Remove(module);
            }
            SetAvailabilityOfControls();
        }

        #endregion

        #region Rename Selected Module

        /// <summary>
        /// Checks run in order: blank name, then a name that ValidationUtil rejects, then a name
        /// used by a different module. Because the duplicate check ignores the module itself,
        /// renaming a module to its current name passes. In quiet mode the message boxes are
        /// skipped, but false is still returned.
        /// </summary>
        public bool RenameModule(string newName)
        {
            try
            {
                Module selectedModule = Project.SelectedModule;
                if (String.IsNullOrWhiteSpace(newName))
                {
                    if (!MessageDisplay.IsQuiet())
                    {
                        MessageDisplay.ShowMessageBox("Can't rename model, because the name is empty.", this);
                    }
                    return false;
                }

                if (!ValidationUtil.IsValidModuleName(newName))
                {
                    if (!MessageDisplay.IsQuiet())
                    {
                        MessageDisplay.ShowMessageBox("Can't rename model, because the new name is not valid. ", this);
                    }
                    return false;
                }

                Module existingModule = Project.Modules.FindByKey(newName);
                if (existingModule != null && existingModule != selectedModule)
                {
                    if (!MessageDisplay.IsQuiet())
                    {
                        MessageDisplay.ShowMessageBox("Can't rename model, because a model with the same name already exists.", this);
                    }
                    return false;
                }

                Loggers.Ui.Debug("Renaming model {0} to {1}", selectedModule.Name, newName);

                // The undo record is pushed before renaming, while selectedModule.Name still holds
                // the old name.
                UndoService.Push(new RenameModuleUndo(selectedModule, selectedModule.Name, newName));

                RenameModule(selectedModule, newName);

                AppControl.ShowStatus(false);
                return true;
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "Failed to remove selected model");
                return false;
            }
        }

        /// <summary>
        /// Project.Modules.ChangeKey re-keys the collection to the new name before module.Name is
        /// assigned. Afterwards, FindByKey(newName) finds the module, as RenameModule's duplicate
        /// check expects.
        /// </summary>
        public void RenameModule(Module module, string newName)
        {
            string oldName = module.Name;

            // update project
            DataLinkQueries.DetachModuleDependencyEventHandlers(module);
            Project.Modules.ChangeKey(module, newName);
            module.Name = newName;

            // update calling actions for run model in other modules
            var otherModules = from otherModule in Project.Modules where otherModule != module select otherModule;
            foreach (Module otherModule in otherModules)
            {
                foreach (IProgramUnitCaller caller in otherModule.Actions.OfType<IProgramUnitCaller>())
                {
                    // Only callers whose module name is a Constant equal to the old name are
                    // rewritten. Module names of any other TypifiedTextType are left as they are.
                    if ((caller.CallableUnitDefinition.ModuleName.Type == TypifiedTextType.Constant)
                        && (caller.CallableUnitDefinition.ModuleName.Value == oldName))
                    {
                        caller.CallableUnitDefinition.ModuleName.Value = newName;
                    }
                }
            }

            Refresh();
        }

        #endregion

        #region Set Start Model

        /// <summary>
        /// Uses the same rule as CanRemoveModule: true for every module except the current start
        /// module.
        /// </summary>
        public bool CanSetStartModuleFlag(Module module)
        {
            return module != Project.StartModule;
        }

        public void SetStartModuleFlag()
        {
            Module selectedModule = Project.SelectedModule;

            if (!CanSetStartModuleFlag(selectedModule))
                return;

            try
            {
                if (Project.StartModule == selectedModule)
                    return;

                Loggers.Ui.Debug("Set as start model: {0}", selectedModule.Name);

                // Undo/Redo support
                UndoService.Push(new SetStartModuleUndo(selectedModule, Project.StartModule));
                SetStartModuleFlag(selectedModule);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "Failed to set as start model");
            }
        }

        /// <summary>
        /// Refresh rebuilds the item controls so that the start marker moves to the new module.
        /// </summary>
        public void SetStartModuleFlag(Module module)
        {
            Project.StartModule = module;
            Refresh();
        }

        #endregion

        #region Select Module

        /// <summary>
        /// Returns early only when the module is already selected, has a tab, and that tab is the
        /// one the work area currently shows. When this method runs during a tab switch,
        /// callersRequireRecalculation belongs to the outgoing selection. It is captured first so
        /// that the overlay, object-control and extension refreshes below run after the new module
        /// is displayed.
        /// </summary>
        public void SelectModule(Module module)
        {
            if (Project.SelectedModule == module
                && _tabControls.ContainsKey(module)
                && WorkArea.TabControl == _tabControls[module])
            {
                return;
            }

            AppControl.SwitchFromExtensionsMode();

            // update callers
            bool callersRequireRecalculation = Project.SelectedModule.CallersRequireRecalculation;
            if (callersRequireRecalculation)
            {
                DataLinkQueries.DetachModuleDependencyEventHandlers(Project.SelectedModule);
                Project.SelectedModule.CallersRequireRecalculation = false;
            }

            Project.SelectedModule = module;

            // A module that already has a tab only swaps it in. An AutoRun module therefore runs
            // again each time it is reselected, just as LoadModule runs it on its first load.
            if (_tabControls.ContainsKey(module))
            {
                WorkArea.TabControl = _tabControls[module];
                WorkArea.RefreshObjectControls();

                if (module.AutoRun)
                {
                    AutoRunService.RunSelectedModule();
                }
            }
            else
            {
                LoadModule();
            }

            WorkArea.AnalysisMode = false;
            WorkArea.RefreshDiagram();
            WorkArea.SideBar.HideReportPreviewPanel();

            AppControl.UpdateCommands();
            AppControl.ShowStatus(true);

            if (callersRequireRecalculation)
            {
                WorkArea.UpdateActionOverlays();
                WorkArea.RefreshObjectControls();
                WorkArea.RefreshExtensions();
            }

            WorkArea.UpdateSelectionBar(WorkArea.SelectedTableControl);

            AppControl.ToolWindowManager.RefreshInputVariablesWindow();
            AppControl.ToolWindowManager.RefreshOutputVariablesWindow();
            AppControl.ToolWindowManager.RefreshOutputTablesWindow();

            // Every item control is sent Deselect, whichever module was chosen.
            Items.ForEach(obj => obj.Deselect());
        }

        /// <summary>
        /// Does nothing on the last module, or when the sidebar confirmation returns false. If the
        /// selected module is not in the list, IndexOf gives -1 and index + 1 selects the first
        /// module.
        /// </summary>
        public void SelectNextModule()
        {
            int index = Project.Modules.IndexOf(Project.SelectedModule);
            if (index == Project.Modules.Count - 1)
                return;

            if (WorkArea.SideBar.ConfirmCloseIfShowReportProgress(false) == false)
                return;

            SelectModule(Project.Modules[index + 1]);
            Refresh();
        }

        /// <summary>
        /// Does nothing on the first module, or when the sidebar confirmation returns false.
        /// Refresh runs after SelectModule, as in SelectNextModule.
        /// </summary>
        public void SelectPreviousModule()
        {
            int index = Project.Modules.IndexOf(Project.SelectedModule);
            if (index == 0)
                return;

            if (WorkArea.SideBar.ConfirmCloseIfShowReportProgress(false) == false)
                return;

            SelectModule(Project.Modules[index - 1]);
            Refresh();
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Builds a new list from the panel's children on each read, so changing the list does not
        /// change the panel.
        /// </summary>
        private List<ModuleItemControl> Items
        {
            get { return pnlModules.Children.OfType<ModuleItemControl>().ToList(); }
        }

        /// <summary>
        /// Returns null when no item control holds the selected module. Because Refresh creates
        /// exactly one item per module, at most one item matches.
        /// </summary>
        private ModuleItemControl SelectedItem
        {
            get { return Items.SingleOrDefault(obj => obj.Module == Project.SelectedModule); }
        }

        #endregion

        #region SetAvailabilityOfControls

        /// <summary>
        /// Reordering only makes sense with at least two modules, so the button is disabled
        /// otherwise.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.EnableControls(Project.Modules.Count > 1, btnReorder);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The add is abandoned when the sidebar confirmation returns false.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (WorkArea.SideBar.ConfirmCloseIfShowReportProgress(true) == false)
                return;

            AddModule();
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            ReorderModules();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The indexer throws KeyNotFoundException if the selected module has no tab yet, so this
        /// can only be read after LoadModule has created one.
        /// </summary>
        public ModuleTabControl TabControl
        {
            get { return _tabControls[Project.SelectedModule]; }
        }

        public Module Module
        {
            get { return Project.SelectedModule; }
        }

        /// <summary>
        /// Assigning the same project is a no-op, so existing tabs survive. A different project
        /// detaches the data-link handlers of every old module and disposes all tabs before the new
        /// project is shown and its selected module loaded.
        /// </summary>
        public Project Project
        {
            get { return _project; }
            set
            {
                if (_project != value)
                {
                    // detach event handlers from existing model
                    if (_project != null)
                    {
                        foreach (Module module in _project.Modules)
                        {
                            DataLinkQueries.DetachEventHandlers(module);
                        }
                    }

                    // clear tabs for current modules
                    foreach (ModuleTabControl tab in _tabControls.Values)
                    {
                        tab.Dispose();
                    }
                    _tabControls.Clear();

                    // update property
                    _project = value;

                    Refresh();
                    LoadModule();
                }
            }
        }

        /// <summary>
        /// Works on Module, which is Project.SelectedModule. A tab is created only when missing,
        /// but its groups are repopulated on every call. The wait cursor is cleared before
        /// parameters are evaluated and action properties validated, so those steps run with the
        /// normal cursor.
        /// </summary>
        private void LoadModule()
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // create new tab for the module
            if (!_tabControls.ContainsKey(Module))
            {
                ModuleTabControl tab = new ModuleTabControl(WorkArea);
                _tabControls.Add(Module, tab);
            }

            // update tree view and diagram
            TabControl.PopulateGroups(Module.Groups);

            // update the diagram and displayed model after it was loaded
            if (Module.SelectedGroup is object)
            {
                TabControl.SelectTab(Module.SelectedGroup.Name);
            }
            else
            {
                TabControl.SelectedIndex = 0;
            }
            WorkArea.TabControl = TabControl;

            // Both overview controls and the sidebar are reset to their first or default views
            // each time a module is loaded.
            ModuleOverviewControl.SelectedTabIndex = 0;
            ReportOverviewControl.SelectedTabIndex = 0;
            WorkArea.SideBar.ResetToDefaultView();

            WorkArea.RefreshObjectControls();
            WorkArea.CreateConnectors();
            WorkArea.ShowResultTableFlag();

            System.Windows.Input.Mouse.OverrideCursor = null;

            Parameters.EvaluateInModule(Module);
            MorphUtil.ValidateActionProperites(Module);

            if (Module.AutoRun)
            {
                AutoRunService.RunSelectedModule();
            }
        }

        #endregion

        #region Import Module

        /// <summary>
        /// Reads a whole project file and imports the chosen modules into the current project. An
        /// empty path from the dialog, a file that fails to read, or a cancelled picker all end the
        /// import without changes.
        /// </summary>
        public void ImportModule()
        {
            // any Morph model file
            Module importedModule;

            string projectPath = DialogService.OpenProjectFile(Properties.Resources.MsgSelectProjectFile, Properties.Resources.MsgImportModuleFilter, "", null, true, Window.GetWindow(this));
            if (String.IsNullOrEmpty(projectPath))
                return;

            Project project;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                project = new Project();
                project.ReadFile(projectPath, true);
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MessageDisplay.ShowMessageBox("Project file is corrupted:" + ex.Message, this);
                return;
            }

            try
            {

                List<string> moduleNames = null;
                // if there's only a single module in the project, the user doesn't need to decide which module to open - and the user doesn't get asked
                if (project.Modules.Count == 1)
                {
                    moduleNames = new List<string>();
                    moduleNames.Add(project.Modules[0].Name);
                }
                else
                {
                    moduleNames = new List<string>();
                    if (!ListPickerDialog.SelectItems(project.Modules.Names, ref moduleNames, Properties.Resources.SelectModuleToImport, Properties.Resources.ImportModule, true, true, Window.GetWindow(this)))
                    {
                        return;
                    }
                }

                ProjectWriter.EmitInitializeLogger(projectPath, moduleNames);

                List<Module> importedModules = new List<Module>();
                foreach (string moduleName in moduleNames)
                {
                    importedModule = project.Modules.FindByKey(moduleName);

                    // new name
                    importedModule.Name = ContractsUtil.GetUniqueName(importedModule.Name, Project.Modules.Names, false);

                    // new note
                    importedModule.Project = Project;

                    importedModule.Note = StringUtil.AppendIfNotEmpty(importedModule.Note, Properties.Resources.NoteImportSummary);
                    // The source path is appended to the note so the imported module records where
                    // it came from.
                    importedModule.Note += Properties.Resources.ImportedFrom + projectPath;

                    AddModule(importedModule, -1, true);

                    importedModules.Add(importedModule);
                }

                // One undo record covers all modules imported by this call.
                UndoService.Push(new ImportModulesUndo(importedModules));
            }
            catch (Exception ex)
            {
                Loggers.Ui.Error(ex, "Failed to import model from file '{0}'", projectPath);
                MessageDisplay.ShowMessageBox("Failed to import model: " + ex.Message, this);
            }
        }

        #endregion

        #region Reorder Modules

        /// <summary>
        /// The dialog edits a copy of the collection. Only when the order differs from
        /// Project.Modules is an undo record pushed and the copy installed. A cancelled or
        /// unchanged dialog leaves the project and the undo stack untouched.
        /// </summary>
        private void ReorderModules()
        {
            var modules = new ModuleCollection(Project, Project.Modules);
            ListEditor<Module>.ShowDialog(
                modules,
                Properties.Resources.ModelOrder,
                null,
                Properties.Resources.StartModule,
                GetImageForReorderDialog,
                GetImageToolTipForReorderDialog,
                Window.GetWindow(this));

            if (!modules.SequenceEqual(Project.Modules))
            {
                Loggers.Ui.Debug(Properties.Resources.StartModule);
                UndoService.Push(new ReorderModulesUndo(Project, Project.Modules, modules));
                Project.Modules = modules;
                Refresh();
            }
        }

        /// <summary>
        /// In the reorder dialog only the start module gets an icon. Every other module gets null,
        /// and the tooltip method follows the same rule.
        /// </summary>
        private ImageSource GetImageForReorderDialog(Module module)
        {
            if (module != Project.StartModule)
            {
                return null;
            }
            return ImageResources.LoadBitmap(AppResources.Img_CommandSetStartModule22x22);
        }

        private string GetImageToolTipForReorderDialog(Module module)
        {
            if (module != Project.StartModule)
            {
                return null;
            }
            return Properties.Resources.StartModule;
        }

        #endregion

        #region Copy Selected Module

        public void CopySelectedModule()
        {
            if (Module == null)
                return;

            try
            {
                string moduleXml = CopyModule(Module);
                ClipboardHelper.Copy(Const.ModuleDataFormat, moduleXml, Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "Failed to copy selected module");
            }
        }

        #endregion

        #region Paste Module

        /// <summary>
        /// Checks only whether the clipboard holds data in the module format, not whether that data
        /// parses.
        /// </summary>
        public bool CanPasteModule
        {
            get { return Clipboard.ContainsData(Const.ModuleDataFormat); }
        }

        /// <summary>
        /// The paste lands directly after afterModule. For example, after the second of four
        /// modules (index 1) it goes to index 2. After the last module the index equals Count,
        /// which AddModule treats as an append. The context menu passes the selected module here.
        /// </summary>
        public void PasteModule(Module afterModule)
        {
            if (!CanPasteModule)
                return;

            try
            {
                Loggers.Ui.Debug("Pasting model, after: " + afterModule.Name);

                object data = Clipboard.GetData(Const.ModuleDataFormat);
                int index = Project.Modules.IndexOf(afterModule) + 1;

                Module newModule = PasteModule(data.ToString(), index);
                UndoService.Push(new PasteModuleUndo(newModule, index));

                SelectModule(newModule);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "Failed to paste model");
            }
        }

        #endregion

        #region Clone Selected Module

        /// <summary>
        /// Takes the same serialize-and-parse path as copy and paste, but without the clipboard.
        /// The clone is inserted right after the original.
        /// </summary>
        public void CloneSelectedModule()
        {
            if (Module == null)
                return;

            try
            {
                Loggers.Ui.Debug("Cloning model '{0}'", Module.Name);

                string moduleXml = CopyModule(Module);
                int index = Project.Modules.IndexOf(Module) + 1;
                Module newModule = PasteModule(moduleXml, index);

                // Undo/Redo support
                UndoService.Push(new CloneModuleUndo(newModule, index));

                SelectModule(newModule);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "Failed to clone selected model");
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Each report image is stored as Base64 text in SerializedImage before the module is
        /// saved, and PasteModule decodes that field back into an image. This writes into the
        /// source module's report images. The result is an XML document string whose root comes
        /// from module.Save.
        /// </summary>
        private string CopyModule(Module module)
        {
            foreach (ReportPage page in module.Report.Pages)
            {
                foreach (ReportImage ri in page.ReportObjects.OfType<ReportImage>())
                {
                    if (ri.Image != null)
                    {
                        ri.SerializedImage = Convert.ToBase64String(WpfUtil.BitmapToByteArray(ri.Image));
                    }
                }
            }

            XDocument document = new XDocument();
            document.Add(module.Save(AppResources.RootNodeName));
            return document.ToString();
        }


        /// <summary>
        /// Builds a new module from the XML and gives it a name not yet used in the project. Table
        /// references in its actions and report are then looked up by name in the new module's own
        /// ModelObjects, so the copy points at its own tables rather than the source module's.
        /// </summary>
        private Module PasteModule(string data, int index)
        {
            XDocument moduleDocument = XDocument.Parse(data);
            Module module = new Module();
            module.Read(moduleDocument.Root);
            module.Name = ContractsUtil.GetUniqueName(module.Name, Project.Modules.Names, false);
            module.Project = Project;

            // model objects
            foreach (Group group in module.Groups)
            {
                foreach (ModelObject mo in group.ModelObjects)
                {
                    foreach (ActionBase action in mo.Actions)
                    {
                        if (action is DeriveTableAction dta)
                        {
                            dta.SourceTable = module.ModelObjects.FindTableByKey(dta.SourceTableName);
                        }
                        else if (action is ChartAction ca)
                        {
                            ca.Chart.SourceTable = module.ModelObjects.FindTableByKey(ca.Chart.SourceTableName);
                            foreach (Category category in ca.Chart.Core.Categories)
                            {
                                category.ReadReferences();
                            }
                        }
                        else if (action is CrossTableAction cta)
                        {
                            cta.CrossTable.SourceTable = module.ModelObjects.FindTableByKey(cta.CrossTable.SourceTableName);
                        }
                        else if (action.InputCount == 2)
                        {
                            action.SecondTable = module.ModelObjects.FindTableByKey(action.SecondTableName);
                        }
                        action.ValidateProperties();
                    }
                }
            }

            // model objects in the report
            foreach (ReportModelObject rmo in module.Report.ReportModelObjects)
            {
                // Each report model object is reattached to the object of the same name in the new
                // module.
                rmo.ModelObject = module.ModelObjects.FindByKey(rmo.ModelObjectName);
            }

            // images
            foreach (ReportPage page in module.Report.Pages)
            {
                foreach (ReportImage ri in page.ReportObjects.OfType<ReportImage>())
                {
                    if (!String.IsNullOrEmpty(ri.SerializedImage))
                    {
                        ri.Image = WpfUtil.ByteArrayToBitmap(Convert.FromBase64String(ri.SerializedImage), BitmapScalingMode.HighQuality);
                    }
                }
            }

            // The module is added and selected only after all references are rewired.
            AddModule(module, index, true);
            return module;
        }

        #endregion

        #region IsExpanded

        /// <summary>
        /// Mirrors the expander's state and shows or hides the header and scroll viewer to match.
        /// </summary>
        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;

                // A call coming from ctlExpand_Expanded or ctlExpand_Collapsed, where the expander
                // already has the value, does not write the expander again.
                if (ctlExpand.IsExpanded != value)
                {
                    ctlExpand.IsExpanded = value;
                }

                WpfUtil.SetVisibility(_isExpanded, grdHeader, scrollViewer);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Keyed by module reference and holds at most one tab per module, created on first load.
        /// Entries are disposed and removed when their module is removed or the project changes.
        /// </summary>
        private readonly Dictionary<Module, ModuleTabControl> _tabControls = new Dictionary<Module, ModuleTabControl>();
        private Project _project;

        #endregion

        #region Events

        public event EventHandler Expanded;

        public event EventHandler Collapsed;

        protected virtual void OnExpanded()
        {
            Expanded?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnCollapsed()
        {
            Collapsed?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Expander Event Handling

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

        #endregion

        #region Module context menu

        /// <summary>
        /// One context menu serves all item controls. Its item fields are looked up once so that
        /// the Opened handler can enable items without searching the menu again.
        /// </summary>
        private ContextMenu _cmnuModule;
        private MenuItem _mnuModulePaste;
        private MenuItem _mnuModuleStart;
        private MenuItem _mnuModuleRemove;

        private void InitializeModuleContextMenu()
        {
            _cmnuModule = (ContextMenu)FindResource("cmnuModule");
            _mnuModulePaste = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuModule, "mnuModulePaste");
            _mnuModuleStart = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuModule, "mnuModuleStart");
            _mnuModuleRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuModule, "mnuModuleRemove");
        }

        /// <summary>
        /// Items are enabled according to the module of the item the menu opened on. Start and
        /// Remove are disabled for the start module, and Paste follows the clipboard.
        /// </summary>
        private void cmnuModule_Opened(object sender, RoutedEventArgs e)
        {
            if (_cmnuModule.PlacementTarget is ModuleItemControl)
            {
                ModuleItemControl itemCtl = (ModuleItemControl)_cmnuModule.PlacementTarget;
                _mnuModulePaste.IsEnabled = CanPasteModule;
                _mnuModuleStart.IsEnabled = CanSetStartModuleFlag(itemCtl.Module);
                _mnuModuleRemove.IsEnabled = CanRemoveModule(itemCtl.Module);
            }
        }

        /// <summary>
        /// Clearing PlacementTarget and resetting Placement to Mouse keeps the next opening from
        /// carrying over the previous item.
        /// </summary>
        private void cmnuModule_Closed(object sender, RoutedEventArgs e)
        {
            _cmnuModule.PlacementTarget = null;
            _cmnuModule.Placement = PlacementMode.Mouse;
        }

        /// <summary>
        /// Opens the inline editor of the selected module's item. Nothing happens when no item
        /// matches.
        /// </summary>
        private void mnuModuleRename_Click(object sender, RoutedEventArgs e)
        {
            SelectedItem?.ShowTextEditor();
        }

        private void mnuModuleClone_Click(object sender, RoutedEventArgs e)
        {
            CloneSelectedModule();
        }

        private void mnuModuleCopy_Click(object sender, RoutedEventArgs e)
        {
            CopySelectedModule();
        }

        /// <summary>
        /// Pastes after the selected module, so the new module appears right below it.
        /// </summary>
        private void mnuModulePaste_Click(object sender, RoutedEventArgs e)
        {
            PasteModule(Module);
        }

        private void mnuModuleStart_Click(object sender, RoutedEventArgs e)
        {
            SetStartModuleFlag();
        }

        private void mnuModuleRemove_Click(object sender, RoutedEventArgs e)
        {
            RemoveModule();
        }

        #endregion  
   }
}
