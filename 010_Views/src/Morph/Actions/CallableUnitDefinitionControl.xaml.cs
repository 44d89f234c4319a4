/*
 * Edits a callable unit definition, whose target is either another module of the current project
 * or a separate project file. Assigning CallableUnitDefinition copies its type, project path and
 * module name into the child controls and then resolves the target. A project target is read from
 * its file into a new Project, and a module target is looked up by name in the container's
 * project. Changes to the type option, module name or project path re-resolve the target and raise
 * PropertyChanged. The resolved Project or Module supplies Tables and ResultTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for CallableUnitDefinitionControl.xaml
    /// </summary>
    internal partial class CallableUnitDefinitionControl : UserControl
    {
        //FIELDS
        private CallableUnitDefinition _callableUnitDefinition = null;
        /// <summary>
        /// Copy of the project path that was last shown or loaded.
        /// ctlProjectFileName_ValueOrTypeChanged compares against it so that an unchanged resolved
        /// path does not read the file again.
        /// </summary>
        private TypifiedPath _prevProjectFileName = null;
        /// <summary>
        /// True only while ShowProperties runs. opType_SelectionChanged checks it so that setting
        /// Type from the definition neither writes back into the definition nor resolves the target
        /// twice.
        /// </summary>
        private bool _isShowingProperties = false;


        //CONSTRUCTORS
        public CallableUnitDefinitionControl()
        {
            InitializeComponent();

            // The module field allows only list selection plus a command button, and clicking that
            // button is handled by ctlModuleName_CommandButtonClick.
            this.ctlModuleName.HideTextOption();
            this.ctlModuleName.HideFilterOption();
            this.ctlModuleName.AddFilterCommand(Localizer.Localize(ResourceStrings.ResolveString(548618049)), Localizer.Localize(ResourceStrings.ResolveString(548618096)), ResourceLoader.GetImage(ResourceStrings.ResolveString(548617998)));
            this.ctlProjectFileName.DisallowFirstValue();
        }


        //PROPERTIES
        public ActionContainer Container { get; set; }
        /// <summary>
        /// Set only by LoadProject. It is null when the path is empty, cannot be resolved or cannot
        /// be read, and ShowProperties also clears it for module targets.
        /// </summary>
        public Project Project { get; private set; }
        /// <summary>
        /// Set only by FindModule. It is null when the name is empty, matches no module or the
        /// lookup throws.
        /// </summary>
        public Module Module { get; private set; }
        private Workflow.ModuleBar.ModuleBarControl ModuleBar => Container.GetWorkArea().AppControl.ModuleBar;


        //METHODS
        public void InitializeOpenButton(Project project, Module module, MetaDataset mds)
        {
            // The open button calls OpenProject with the project and parameters given here, so
            // this must be called before the button is used.
            ctlProjectFileName.ShowOpenButton(Localizer.Localize("Open a new instance of Morph and load the selected project file"), project, module, mds, OpenProject);
        }

        private void ShowProperties()
        {
            if (_callableUnitDefinition == null)
                return;

            // Raised before Type is assigned, because that assignment can fire
            // opType_SelectionChanged.
            _isShowingProperties = true;

            //module
            var _modules = Container.GetProject().Modules.Names.ToList();
            // The current module is left out of the list so that a module cannot select itself as
            // the module it calls.
            if (_modules.Contains(Container.GetModule().Name))
                _modules.Remove(Container.GetModule().Name);
            ctlModuleName.SetListValues(_modules);

            this.Type = _callableUnitDefinition.Type;
            // The clone is taken before ProjectFileName is assigned, so a change handler fired by
            // that assignment sees a matching path and returns without loading.
            _prevProjectFileName = _callableUnitDefinition.ProjectFileName.Clone();
            this.ProjectFileName = _callableUnitDefinition.ProjectFileName;
            this.ModuleName = _callableUnitDefinition.ModuleName;
            
            // Only the target of the selected kind is resolved. Module is not cleared for project
            // targets.
            if (_callableUnitDefinition.Type == CallableUnitType.Project)
            {
                LoadProject(this.ProjectFileName);
            }
            else if (_callableUnitDefinition.Type == CallableUnitType.Module)
            {
                Project = null;
                FindModule(this.ModuleName);
            }

            _isShowingProperties = false;
            SetAvailabilityOfControls();
            SetCaption();
        }

        private void SetAvailabilityOfControls()
        {
            // Option index 0 is the module kind and index 1 is the project kind, matching
            // SetCaption and the cast in the Type property.
            WpfUtil.SetVisibility(this.opType.SelectedOptionIndex == 0, ctlModuleName, btnOpenModule);
            WpfUtil.SetVisibility(this.opType.SelectedOptionIndex == 1, ctlProjectFileName);
            // The open-module button is enabled only when a module name resolved to an existing
            // module.
            WpfUtil.EnableControls((this.opType.SelectedOptionIndex == 0) && (this.Module != null), btnOpenModule);
        }

        private void SetCaption()
        {
            this.tbMode.Text = (this.opType.SelectedOptionIndex == 0) ? Localizer.Localize("Module") : Localizer.Localize("Project");
        }

        /// <summary>
        /// The module kind only needs a non-empty name. The project kind needs a path, and that
        /// path must not resolve to the calling project's own file. Any other type passes.
        /// </summary>
        public bool Validate(Project proj, ParameterCollection parameters)
        {
            if (CallableUnitDefinition.Type == CallableUnitType.Module)
            {
                if (!this.ctlModuleName.ValidateValue(Localizer.Localize("Please enter a module name"), null))
                    return false;
            }
            else if (CallableUnitDefinition.Type == CallableUnitType.Project)
            {
                if (!this.ctlProjectFileName.Validate(Localizer.Localize("Please select a project file"), null))
                    return false;

                var _projFilename = MorphUtil.SafeGetTypifiedPathValue(ProjectFileName, proj, parameters, true);
                // The self-call check applies only when the calling project has a file path. The
                // comparison ignores case, so "C:\A.morph" and "c:\a.morph" count as the same
                // file.
                if (!string.IsNullOrEmpty(proj.FilePath) && StringUtil.AreStringsEqualCaseInsensitive(_projFilename, proj.FilePath))
                {
                    ctlProjectFileName.Focus();
                    MessageDialogs.ShowError(Localizer.Localize("Invalid project file name. A project can not be called from itself."), this);
                    return false;
                }
            }
            return true;
        }

        private void OpenProject(Project project, ParameterCollection parameters)
        {
            try
            {
                // A failure to resolve the path and a missing file both land in the catch block
                // and are reported there as one error dialog.
                var _projFilename = MorphUtil.GetTypifiedPathValue(ProjectFileName, project, parameters, true);
                if (!System.IO.File.Exists(_projFilename))
                {
                    throw new Exception(string.Format(Localizer.Localize("The file '{0}' does not exist"), _projFilename));
                }

                Global.OpenProjectInNewInstance(_projFilename, null);
            }
            catch (Exception exc)
            {
                // The suffix is added to the exception message only if the message does not
                // already end with it.
                MessageDialogs.ShowError(string.Format(Localizer.Localize("Workflow file was not successfully opened.{0}"), StringUtil.AppendIfNotEndsWith(exc.Message, ResourceStrings.ResolveString(548617795), false)), this);
            }
        }

        private void LoadProject(TypifiedPath fileName)
        {
            if (fileName != null && fileName.HasValue)
            {
                try
                {
                    // The path is resolved with the container's project and the current module's
                    // parameters.
                    string _path = MorphUtil.GetTypifiedPathValue(fileName, Container.GetProject(), Container.GetModule().Parameters, true);

                    // Project is assigned before ReadFile, so a read failure is reset to null in
                    // the catch block instead of leaving a half-read project.
                    Project = new Project();
                    Project.ReadFile(_path, false);
                }
                catch (Exception)
                {
                    Project = null;
                }
            }
            else
                Project = null;
        }

        private void FindModule(TypifiedText moduleName)
        {
            if (moduleName != null && moduleName.HasValue)
            {
                try
                {
                    // The text is resolved with the current module's parameters. SingleOrDefault
                    // gives null when no module matches and throws when two match, and the catch
                    // turns that into null as well.
                    string _name = moduleName.GetTextValue(Container.GetModule().Parameters, null, false);
                    Module = Enumerable.SingleOrDefault<Module>(Container.GetProject().Modules, b => b.Name == _name);
                }
                catch (Exception)
                {
                    Module = null;
                }
            }
            else
                Module = null;
        }


        //PROPERTIES
        public CallableUnitDefinition CallableUnitDefinition
        {
            get { return _callableUnitDefinition; }
            set
            {
                // This is a reference check, so assigning the same instance again does not refresh
                // the controls.
                if (_callableUnitDefinition != value)
                {
                    _callableUnitDefinition = value;
                    ShowProperties();
                }
            }
        }

        public TypifiedText ModuleName
        {
            get { return ctlModuleName.TypifiedText; }
            set { ctlModuleName.TypifiedText = value; }
        }

        public TypifiedPath ProjectFileName
        {
            get { return ctlProjectFileName.TypifiedPath; }
            set { ctlProjectFileName.TypifiedPath = value; }
        }

        public CallableUnitType Type
        {
            // The enum values must line up with the option order for this cast and the setter's
            // cast to hold.
            get { return (CallableUnitType)opType.SelectedOptionIndex; }
            set
            {
                opType.SelectedOptionIndex = (int)value;
            }
        }

        public int LabelWidth
        {
            set
            {
                // Example: a LabelWidth of 150 with an options column 40 pixels wide gives a label
                // column of 110 pixels.
                colLabel.Width = new GridLength(value - colOptions.Width.Value, GridUnitType.Pixel);
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Empty means the selected target kind could not be resolved to a project or
                // module.
                if (_callableUnitDefinition.Type == CallableUnitType.Project)
                    return this.Project == null;
                else if (_callableUnitDefinition.Type == CallableUnitType.Module)
                    return this.Module == null;
                else
                    return true;
            }
        }

        public TableCollection Tables
        {
            get
            {
                // For a project target, the tables come from that project's start module.
                if (_callableUnitDefinition.Type == CallableUnitType.Project)
                {
                    if (Project != null)
                        return Project.StartModule.Tables;
                }
                else if (_callableUnitDefinition.Type == CallableUnitType.Module)
                {
                    if (this.Module != null)
                        return Module.Tables;
                }
                return null;
            }
        }

        public Microsoft.FSharp.Core.FSharpOption<Table> ResultTable
        {
            get
            {
                if (_callableUnitDefinition.Type == CallableUnitType.Project)
                {
                    if (Project != null)
                        return Project.StartModule.ResultTable;
                }
                else if (_callableUnitDefinition.Type == CallableUnitType.Module)
                {
                    if (this.Module != null)
                        return Module.ResultTable;
                }
                // Null here is how F# represents None for the option type.
                return null;
            }
        }


        //EVENTS
        public event EventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }


        //EVENT HANDLERS
        private void opType_SelectionChanged(object sender, EventArgs e)
        {
            if (!_isShowingProperties)
            {
                // The new kind is written straight into the definition. A target is resolved only
                // if none was resolved earlier, so switching back keeps the earlier result.
                _callableUnitDefinition.Type = (CallableUnitType)opType.SelectedOptionIndex;

                if (_callableUnitDefinition.Type == CallableUnitType.Project && Project == null)
                    LoadProject(this.ProjectFileName);
                else if (_callableUnitDefinition.Type == CallableUnitType.Module && Module == null)
                    FindModule(this.ModuleName);

                SetAvailabilityOfControls();
                SetCaption();
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        private void ctlModuleName_ValueOrTypeChanged(object sender, EventArgs e)
        {
            // Any edit to the name looks up the module again and re-enables the open button to
            // match.
            FindModule(this.ModuleName);
            SetAvailabilityOfControls();
            OnPropertyChanged(EventArgs.Empty);
        }

        private void ctlModuleName_CommandButtonClick(object sender, StringEventArgs e)
        {
            // Only a non-null result counts as a module that was created, and anything else leaves
            // the control unchanged.
            var _module = ModuleBar.AddModule(false);
            if (_module != null)
            {
                // A count of exactly two means the project now has its first module besides the
                // original one, so the module bar is expanded to show it.
                if (Container.GetProject().Modules.Count == 2 && !ModuleBar.IsExpanded)
                    ModuleBar.IsExpanded = true;

                // The current list is extended with the new name, and the new module is then
                // selected as the value.
                var _modules = (List<string>)(object)ctlModuleName.GetListValues();
                _modules.Add(_module.Name);
                ctlModuleName.SetListValues(_modules);
                ctlModuleName.TypifiedText.Value = _module.Name;
                ctlModuleName.ReloadValue();
                ctlModuleName.CloseFilterPopup();
                FindModule(this.ModuleName);
                SetAvailabilityOfControls();
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        private void ctlProjectFileName_ValueOrTypeChanged(object sender, EventArgs e)
        {
            string _path = MorphUtil.SafeGetTypifiedPathValue(ProjectFileName, Container.GetProject(), Container.GetModule().Parameters, true);
            // Both early exits still raise PropertyChanged. Example: if the previous path and the
            // new path resolve to the same file in different case, nothing is reloaded.
            if (Project != null && StringUtil.AreStringsEqualCaseInsensitive(Project.FilePath, _path))
            {
                OnPropertyChanged(EventArgs.Empty);
                return;
            }
            if (_prevProjectFileName != null && StringUtil.AreStringsEqualCaseInsensitive(MorphUtil.SafeGetTypifiedPathValue(_prevProjectFileName, Container.GetProject(), Container.GetModule().Parameters, true), _path))
            {
                OnPropertyChanged(EventArgs.Empty);
                return;
            }

            LoadProject(ProjectFileName);
            OnPropertyChanged(EventArgs.Empty);
            // The clone is taken only after a real load, so the next comparison uses the path that
            // was loaded.
            _prevProjectFileName = this.ProjectFileName.Clone();
        }


        private void btnOpenModule_Click(object sender, RoutedEventArgs e)
        {
            if (Module != null)
            {
                // The module is kept in a local before the side bar's extender is hidden.
                var _module = Module;

                var _selectModule= Container.GetWorkArea().SideBar.HideExtenderIfAny(true);
                // Only an explicit false from HideExtenderIfAny stops the selection. Null and true
                // both select the module.
                if(_selectModule == null || _selectModule == true)
                    Container.GetWorkArea().ModuleBar.SelectModule(_module);
            }
        }
    }
}
