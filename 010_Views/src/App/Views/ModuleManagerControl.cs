/*
 * Keeps a project's module list in a side panel and in step with Project.Modules, rebuilding one
 * ModuleItemControl per module after each change. Adding, deleting, renaming, reordering, pasting,
 * duplicating and importing each change the collection and post a matching command object to
 * EventBus. Switching modules goes through SelectModule, which reuses a cached ModuleViewState per
 * module or builds one in LoadSelectedModule. SetEditorContext must run before SetProject, because
 * SetProject loads the selected module at once and that reads the editor context. Copy and
 * duplicate share one XML round trip, SerializeModule then DeserializeModule.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Charting;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace App.Views
{
	sealed partial class ModuleManagerControl : UserControl
	{
		private WorkspaceHost workspaceHost;
		private ProjectModel editorContext;
		private bool isShown;
		private Project project;
		private ContextMenu moduleContextMenu;
		private MenuItem pasteModuleMenuItem;
		private MenuItem deleteModuleMenuItem;
		private MenuItem changeStartModuleMenuItem;
		/// <summary>
		/// Editor view state cached per module by reference. LoadSelectedModule adds entries and
		/// RemoveModule drops them, so returning to a module restores its state instead of
		/// rebuilding it.
		/// </summary>
		private Dictionary<Module, ModuleViewState> viewStates = new Dictionary<Module, ModuleViewState>();
		public ModuleManagerControl()
		{
			InitializeComponent();
			InitializeContextMenu();
			modulePanel.twn();
		}
		public WorkspaceHost GetWorkspaceHost()
		{
			return workspaceHost;
		}
		public void SetWorkspaceHost(WorkspaceHost e)
		{
			workspaceHost = e;
		}
		public ProjectModel GetEditorContext()
		{
			return editorContext;
		}
		public void SetEditorContext(ProjectModel e)
		{
			editorContext = e;
		}
		/// <summary>
		/// Drops every item control and recreates one per module in collection order, all sharing
		/// one context menu. Callers run it after each structural change.
		/// </summary>
		public void RefreshModuleList()
		{
			moduleStackPanel.Children.Clear();
			foreach (Module current in this.GetProject().Modules)
			{
				ModuleItemControl itemControl = new ModuleItemControl(current, this, this.moduleContextMenu);
				this.moduleStackPanel.Children.Add(itemControl);
			}
			this.UpdateSortButton();
		}
		/// <summary>
		/// The flag decides whether the new module becomes the selection. On any exception the
		/// error is reported and null is returned instead of the module.
		/// </summary>
		public Module AddNewModule(bool e)
		{
			Module result;
			try
			{
				Module module = new Module(ModuleHelper.gfz(this.GetProject()));
				ErrorLogger.cny(module);
				this.InsertModule(module, -1, e);
				// -1 matches the append position passed to InsertModule just above.
				EventBus.eff(new AddModuleCommand(module, -1));
				this.SetShown(true);
				this.RefreshModuleList();
				result = module;
			}
			catch (Exception ex)
			{
				AppContext2.bwr(ex, "Error.");
				result = null;
			}
			return result;
		}
		/// <summary>
		/// s of -1, or any index past the last, appends; otherwise the module goes in at s and
		/// later ones shift. With 3 modules, s=5 appends at index 3 and s=1 puts it at index 1.
		/// With v set, SelectedModule is assigned before SelectModule runs, so the
		/// CallersRequireRecalculation flag that SelectModule checks is this new module's own, and
		/// it is cleared there.
		/// </summary>
		public void InsertModule(Module e, int s, bool v)
		{
			if (s == -1 || s > this.GetProject().Modules.Count - 1)
			{
				this.GetProject().Modules.Add(e);
			}
			else
			{
				this.GetProject().Modules.Insert(s, e);
			}
			e.CallersRequireRecalculation = true;
			this.RefreshModuleList();
			if (v)
			{
				this.GetProject().SelectedModule = e;
				this.SelectModule(e);
			}
			this.UpdateSortButton();
		}
		/// <summary>
		/// A plain reference test against StartModule. It backs the start-module guards and the
		/// enabling of menu items.
		/// </summary>
		public bool IsNotStartModule(Module e)
		{
			return e != this.GetProject().StartModule;
		}
		/// <summary>
		/// The start module is never deleted. The index is taken before removal so
		/// RemoveModuleCommand records where the module sat.
		/// </summary>
		public void DeleteSelectedModule()
		{
			Module selectedModule = this.GetProject().SelectedModule;
			if (!this.IsNotStartModule(selectedModule))
			{
				return;
			}
			try
			{
				ErrorLogger.cnz(selectedModule);
				int index = this.GetProject().Modules.IndexOf(selectedModule);
				this.RemoveModule(selectedModule);
				EventBus.eff(new RemoveModuleCommand(selectedModule, index));
				this.RefreshModuleList();
			}
			catch (Exception ex)
			{
				AppContext2.bwr(ex, "Error.");
			}
		}
		/// <summary>
		/// The selection falls back to the start module before SelectModule runs, so the
		/// recalculation flag read inside SelectModule is the start module's, not the removed
		/// one's.
		/// </summary>
		public void RemoveModule(Module e)
		{
			this.GetProject().Modules.Remove(e);
			this.GetProject().SelectedModule = this.GetProject().StartModule;
			ModuleHelper.ghd(e);
			ModuleHelper.ghe(e);
			this.RefreshModuleList();
			this.SelectModule(this.GetProject().SelectedModule);
			if (this.viewStates.ContainsKey(e))
			{
				this.viewStates.Remove(e);
			}
			this.UpdateSortButton();
		}
		/// <summary>
		/// Checks in order: blank, then format, then a name clash. A clash with the selected module
		/// itself is allowed, so keeping the same name passes. Returns true only when the rename is
		/// applied.
		/// </summary>
		public bool RenameSelectedModule(string e)
		{
			bool result;
			try
			{
				Module selectedModule = this.GetProject().SelectedModule;
				if (string.IsNullOrWhiteSpace(e))
				{
					MessageDialogs.fae("Name cannot be blank.", this);
					result = false;
				}
				else
				{
					if (!ValidationUtil.IsValidModuleName(e))
					{
						MessageDialogs.fae("Name must begin with a letter and can only contain letters, digits, and underscores.", this);
						result = false;
					}
					else
					{
						Module module = this.GetProject().Modules.FindByKey(e);
						if (module != null && module != selectedModule)
						{
							MessageDialogs.fae("A module with that name already exists.", this);
							result = false;
						}
						else
						{
							ErrorLogger.coa(selectedModule.Name, e);
							// The command is built before ApplyModuleRename so it still reads the
							// old name from selectedModule.Name.
							EventBus.eff(new RenameModuleCommand(selectedModule, selectedModule.Name, e));
							this.ApplyModuleRename(selectedModule, e);
							this.GetWorkspaceHost().xwn(false);
							result = true;
						}
					}
				}
			}
			catch (Exception e2)
			{
				AppContext2.bwr(e2, "Error.");
				result = false;
			}
			return result;
		}
		/// <summary>
		/// The old name is kept first because e.Name is overwritten. ChangeKey runs before the
		/// assignment so the collection's key follows the name. Calls in other modules whose module
		/// name is a literal equal to the old name are retargeted; non-literal names stay as they
		/// are. Renaming "Load" to "Import" turns each literal target "Load" into "Import".
		/// </summary>
		public void ApplyModuleRename(Module e, string s)
		{
			string name = e.Name;
			ModuleHelper.ghe(e);
			this.GetProject().Modules.ChangeKey(e, s);
			e.Name = s;
			foreach (Module item in this.GetProject().Modules.Except(
				new[]
				{
					e
				}))
			{
				foreach (IProgramUnitCaller current in item.Actions.OfType<IProgramUnitCaller>())
				{
					if (current.CallableUnitDefinition.ModuleName.Type == TypifiedTextType.Literal && current.CallableUnitDefinition.ModuleName.Value == name)
					{
						current.CallableUnitDefinition.ModuleName.Value = s;
					}
				}
			}
			this.RefreshModuleList();
		}
		/// <summary>
		/// Same reference test as IsNotStartModule.
		/// </summary>
		public bool CanDeleteModule(Module e)
		{
			return e != this.GetProject().StartModule;
		}
		/// <summary>
		/// Leaves when the selection already is the start module. The command captures the previous
		/// start module before ApplyStartModule replaces it.
		/// </summary>
		public void SetSelectedAsStart()
		{
			Module selectedModule = this.GetProject().SelectedModule;
			if (!this.CanDeleteModule(selectedModule))
			{
				return;
			}
			try
			{
				Module startModule = this.GetProject().StartModule;
				if (startModule != selectedModule)
				{
					ErrorLogger.cob(selectedModule);
					EventBus.eff(new SetStartModuleCommand(selectedModule, this.GetProject().StartModule));
					this.ApplyStartModule(selectedModule);
				}
			}
			catch (Exception ex)
			{
				AppContext2.bwr(ex, "Error.");
			}
		}
		public void ApplyStartModule(Module e)
		{
			this.GetProject().StartModule = e;
			this.RefreshModuleList();
		}
		/// <summary>
		/// Returns early only when e is already selected, has cached state, and the editor context
		/// reports that same state. Otherwise a cached state is restored through acej and a missing
		/// one is built by LoadSelectedModule. Each item control then gets iko.
		/// </summary>
		public void SelectModule(Module e)
		{
			if (this.GetProject().SelectedModule == e && this.viewStates.ContainsKey(e) && this.GetEditorContext().acei() == this.viewStates[e])
			{
				return;
			}
			this.GetWorkspaceHost().xwm();
			// Read before SelectedModule changes, so it belongs to the module being left. When
			// set, ghe runs on that module, the flag is cleared, and after loading three extra
			// editor context calls run.
			bool callersRequireRecalculation = this.GetProject().SelectedModule.CallersRequireRecalculation;
			if (callersRequireRecalculation)
			{
				ModuleHelper.ghe(this.GetProject().SelectedModule);
				this.GetProject().SelectedModule.CallersRequireRecalculation = false;
			}
			this.GetProject().SelectedModule = e;
			if (this.viewStates.ContainsKey(e))
			{
				this.GetEditorContext().acej(this.viewStates[e]);
				this.GetEditorContext().acez();
				// Only the cached branch needs this, because LoadSelectedModule runs
				// AutoRunner.gld itself for AutoRun modules.
				if (e.AutoRun)
				{
					AutoRunner.gld();
				}
			}
			else
			{
				this.LoadSelectedModule();
			}
			this.GetEditorContext().ackx(false);
			this.GetEditorContext().acls();
			this.GetEditorContext().acdn.tht();
			this.GetWorkspaceHost().xvg();
			this.GetWorkspaceHost().xwn(true);
			if (callersRequireRecalculation)
			{
				this.GetEditorContext().acew();
				this.GetEditorContext().acez();
				this.GetEditorContext().acfa();
			}
			this.GetEditorContext().acdu.agpx(this.GetEditorContext().acgl());
			this.GetWorkspaceHost().xuy().lqt();
			this.GetWorkspaceHost().xuy().lqu();
			this.GetWorkspaceHost().xuy().lqv();
			using (List<ModuleItemControl>.Enumerator enumerator = this.GetItemControls().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ModuleItemControl current = enumerator.Current;
					current.iko();
				}
			}
		}
		/// <summary>
		/// Changes the selection to the next module. Collection order is left as it is. Does
		/// nothing at the last index.
		/// </summary>
		public void MoveSelectedDown()
		{
			int num = this.GetProject().Modules.IndexOf(this.GetProject().SelectedModule);
			if (num == this.GetProject().Modules.Count - 1)
			{
				return;
			}
			bool? flag = this.GetEditorContext().acdn.__na235521938c3f2081cc6bdff(false);
			bool valueOrDefault = flag.GetValueOrDefault();
            // Passes when the call returns true or null; only an explicit false stops the switch.
            if (!(!valueOrDefault && flag.HasValue))
			{
				this.SelectModule(this.GetProject().Modules[num + 1]);
				this.RefreshModuleList();
			}
		}
		/// <summary>
		/// Mirror of MoveSelectedDown: selects the previous module and does nothing at index 0.
		/// </summary>
		public void MoveSelectedUp()
		{
			int num = this.GetProject().Modules.IndexOf(this.GetProject().SelectedModule);
			if (num == 0)
			{
				return;
			}
			bool? flag = this.GetEditorContext().acdn.__na235521938c3f2081cc6bdff(false);
			bool valueOrDefault = flag.GetValueOrDefault();
            if (!(!valueOrDefault && flag.HasValue))
			{
				this.SelectModule(this.GetProject().Modules[num - 1]);
				this.RefreshModuleList();
			}
		}
		private List<ModuleItemControl> GetItemControls()
		{
			return this.moduleStackPanel.Children.OfType<ModuleItemControl>().ToList<ModuleItemControl>();
		}
		/// <summary>
		/// Null when no item control shows the selected module. SingleOrDefault throws if more than
		/// one does.
		/// </summary>
		private ModuleItemControl GetSelectedItemControl()
		{
			return this.GetItemControls().SingleOrDefault(
				(ModuleItemControl e) => e.ikm() == this.GetProject().SelectedModule);
		}
		/// <summary>
		/// Sorting is enabled only with two or more modules.
		/// </summary>
		private void UpdateSortButton()
		{
			WpfUtil.EnableControls(this.GetProject().Modules.Count > 1, 
				new UIElement[]
			{
				this.sortModulesButton
			});
		}
		/// <summary>
		/// Uses the same true-or-null gate as the move methods, but passes true to the check.
		/// </summary>
		private void AddModuleButton_Click(object e, RoutedEventArgs s)
		{
			bool? flag = this.GetEditorContext().acdn.__na235521938c3f2081cc6bdff(true);
			bool valueOrDefault = flag.GetValueOrDefault();
            if (!(!valueOrDefault && flag.HasValue))
			{
				this.AddNewModule(true);
			}
		}
		private void SortModulesButton_Click(object e, RoutedEventArgs s)
		{
			this.SortModules();
		}
		/// <summary>
		/// Throws KeyNotFoundException if the selected module has no cached state.
		/// LoadSelectedModule creates that state before using this.
		/// </summary>
		public ModuleViewState GetSelectedViewState()
		{
			return this.viewStates[this.GetProject().SelectedModule];
		}
		public Module GetSelectedModule()
		{
			return this.GetProject().SelectedModule;
		}
		public Project GetProject()
		{
			return this.project;
		}
		/// <summary>
		/// The viewStates cache is kept, so entries for modules of an earlier project stay in it.
		/// </summary>
		public void SetProject(Project e)
		{
			this.project = e;
			this.RefreshModuleList();
			this.LoadSelectedModule();
		}
		/// <summary>
		/// Creates the view state if it is missing and fills it from the module's groups. It
		/// positions the state on SelectedGroup by name, or on index 0 when there is none, and
		/// hands it to the editor context. The wait cursor is cleared before parameter evaluation
		/// and action validation run.
		/// </summary>
		private void LoadSelectedModule()
		{
			Mouse.OverrideCursor = Cursors.Wait;
			if (!this.viewStates.ContainsKey(this.GetSelectedModule()))
			{
				ModuleViewState value = new ModuleViewState(this.GetEditorContext());
				this.viewStates.Add(this.GetSelectedModule(), value);
			}
			this.GetSelectedViewState().icn(this.GetSelectedModule().Groups);
			if (this.GetSelectedModule().SelectedGroup != null)
			{
				this.GetSelectedViewState().jhc(this.GetSelectedModule().SelectedGroup.Name);
			}
			else
			{
				this.GetSelectedViewState().SelectedIndex = 0;
			}
			this.GetEditorContext().acej(this.GetSelectedViewState());
			DefaultPanel.afdv(0);
			EmptyPanel.aixl(0);
			this.GetEditorContext().acdn.tio();
			this.GetEditorContext().acez();
			this.GetEditorContext().acey();
			this.GetEditorContext().ackb();
			Mouse.OverrideCursor = null;
			Parameters.EvaluateInModule(this.GetSelectedModule());
			MorphUtil.ValidateActionProperites(this.GetSelectedModule());
			if (this.GetSelectedModule().AutoRun)
			{
				AutoRunner.gld();
			}
		}
		public void ImportModules()
		{
			// An empty or null path means the dialog was cancelled, and nothing is imported.
			string text = FileDialogs.fwz("Open Module(s)", "Morph Module files (.xml)|*.xml", "Select the project file to open.", null, true, Window.GetWindow(this));
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			Project project;
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				// The file is read into a separate Project, so the current project is untouched
				// until modules are moved across.
				project = new Project();
				project.ReadFile(text, true);
				Mouse.OverrideCursor = null;
			}
			catch (Exception ex)
			{
				// The cursor is reset here as well, since the exception skips the reset in the try
				// block.
				Mouse.OverrideCursor = null;
				MessageDialogs.fae("Cannot load file. " + ex.Message, this);
				return;
			}
			try
			{
				List<string> list = null;
				// A single module is taken without asking. With several, the picker fills the
				// list, and cancelling it leaves with nothing imported.
				if (project.Modules.Count == 1)
				{
					list = new List<string>
					{
						project.Modules[0].Name
					};
				}
				else
				{
					list = new List<string>();
					if (!SchemaPickerDialog.ung(project.Modules.Names, 
						ref list, 
						"Modules:", 
						"Select Modules", 
						true, 
						Window.GetWindow(this)))
					{
						return;
					}
				}
				ErrorLogger.cof(text, list);
				List<Module> list2 = new List<Module>();
				foreach (string current in list)
				{
					Module module = project.Modules.FindByKey(current);
					// ggo is given the current project's names so the imported name fits among
					// them. The module is then attached to this project, its note records the
					// source path, and it is appended and selected.
					module.Name = ModuleHelper.ggo(module.Name, this.GetProject().Modules.Names, false);
					module.Project = this.GetProject();
					module.Note = StringUtil.AppendIfNotEmpty(module.Note, "\n\n");
					module.Note = module.Note + "Opened from file: " + text;
					this.InsertModule(module, -1, true);
					list2.Add(module);
				}
				// One command covers the whole batch, posted after every module is inserted.
				EventBus.eff(new ImportModulesCommand(list2));
			}
			catch (Exception ex2)
			{
				ErrorLogger.crf(ex2, null);
				MessageDialogs.fae("Cannot open module. " + ex2.Message, this);
			}
		}
		/// <summary>
		/// The dialog edits a copy of the collection. Only when the order differs is the command
		/// posted and the project's collection replaced; an unchanged order logs nothing.
		/// </summary>
		private void SortModules()
		{
			ModuleCollection sortedModules = new ModuleCollection(this.GetProject(), this.GetProject().Modules);
			ListEditorDialog<Module>.htn(sortedModules, "Sort Modules", null, "Select the module order.", 
				new Func<Module, ImageSource>(this.GetSortIcon), 
				new Func<Module, string>(this.GetSortToolTip), Window.GetWindow(this));
			if (!sortedModules.SequenceEqual(this.GetProject().Modules))
			{
				ErrorLogger.coc();
				EventBus.eff(new ReorderModulesCommand(this.GetProject(), this.GetProject().Modules, sortedModules));
				this.GetProject().Modules = sortedModules;
				this.RefreshModuleList();
			}
		}
		/// <summary>
		/// Only the start module gets an icon. The tooltip below follows the same rule, and other
		/// modules get null.
		/// </summary>
		private ImageSource GetSortIcon(Module e)
		{
			if (e != this.GetProject().StartModule)
			{
				return null;
			}
			return ImageResources.inb("start_module.png");
		}
		private string GetSortToolTip(Module e)
		{
			if (e != this.GetProject().StartModule)
			{
				return null;
			}
			return "This is the start module.";
		}
		/// <summary>
		/// Sends the module's XML under the name "Module Data", the same data format CanPaste and
		/// PasteModuleAfter look for on the clipboard.
		/// </summary>
		public void CopySelectedModule()
		{
			if (this.GetSelectedModule() == null)
			{
				return;
			}
			try
			{
				string obj = this.SerializeModule(this.GetSelectedModule());
				TextExporter.kkb("Module Data", obj, null);
			}
			catch (Exception ex)
			{
				AppContext2.bwr(ex, "Error getting module data.");
			}
		}
		public bool CanPaste()
		{
			return Clipboard.ContainsData("Module Data");
		}
		/// <summary>
		/// Pastes right after e: with e at index 2 the new module lands at 3. DeserializeModule
		/// inserts and selects it before the command is posted.
		/// </summary>
		public void PasteModuleAfter(Module e)
		{
			if (!this.CanPaste())
			{
				return;
			}
			try
			{
				ErrorLogger.coe(e);
				object data = Clipboard.GetData("Module Data");
				int index = this.GetProject().Modules.IndexOf(e) + 1;
				Module module = this.DeserializeModule(data.ToString(), index);
				EventBus.eff(new PasteModuleCommand(module, index));
				this.SelectModule(module);
				if (module.AutoRun)
				{
					AutoRunner.gld();
				}
			}
			catch (Exception ex)
			{
				AppContext2.bwr(ex, "Error pasting new module.");
			}
		}
		/// <summary>
		/// Same path as copy and paste without the clipboard, placing the copy right after the
		/// original.
		/// </summary>
		public void DuplicateSelectedModule()
		{
			if (this.GetSelectedModule() == null)
			{
				return;
			}
			try
			{
				ErrorLogger.cod(this.GetSelectedModule());
				string text = this.SerializeModule(this.GetSelectedModule());
				int num = this.GetProject().Modules.IndexOf(this.GetSelectedModule()) + 1;
				Module module = this.DeserializeModule(text, num);
				EventBus.eff(new DuplicateModuleCommand(module, num));
				this.SelectModule(module);
				if (module.AutoRun)
				{
					AutoRunner.gld();
				}
			}
			catch (Exception ex)
			{
				AppContext2.bwr(ex, "Error pasting new module.");
			}
		}
		/// <summary>
		/// Images are stored as Base64 in SerializedImage so they travel inside the XML. This
		/// writes into the source module's report objects.
		/// </summary>
		private string SerializeModule(Module e)
		{
			foreach (ReportPage current in e.Report.Pages)
			{
				foreach (ReportImage current2 in current.ReportObjects.OfType<ReportImage>())
				{
					if (current2.Image != null)
					{
						current2.SerializedImage = Convert.ToBase64String(WpfUtil.BitmapToByteArray(current2.Image));
					}
				}
			}
			XDocument xDocument = new XDocument();
			xDocument.Add(e.Save("Module"));
			return xDocument.ToString();
		}
		/// <summary>
		/// Builds a new Module from the XML and makes its name fit with ggo against the project's
		/// names. Table and model object references are stored by name, so each is resolved against
		/// the new module's own objects, not the source's. It is inserted at s and selected before
		/// being returned.
		/// </summary>
		private Module DeserializeModule(string e, int s)
		{
			XDocument document = XDocument.Parse(e);
            Module module = new Module();
			module.Read(document.Root);
			module.Name = ModuleHelper.ggo(module.Name, this.GetProject().Modules.Names, false);
			module.Project = this.GetProject();
			foreach (Group current in module.Groups)
			{
				foreach (ModelObject current2 in current.ModelObjects)
				{
					foreach (ActionBase current3 in current2.Actions)
					{
						DeriveTableAction deriveTableAction = current3 as DeriveTableAction;
						if (deriveTableAction != null)
						{
							deriveTableAction.SourceTable = module.ModelObjects.FindTableByKey(deriveTableAction.SourceTableName);
						}
						else
						{
							ChartAction chartAction = current3 as ChartAction;
							if (chartAction != null)
							{
								chartAction.Chart.SourceTable = module.ModelObjects.FindTableByKey(chartAction.Chart.SourceTableName);
								foreach (Category current4 in chartAction.Chart.Core.Categories)
								{
									current4.ReadReferences();
								}
							}
							else
							{
								CrossTableAction crossTableAction = current3 as CrossTableAction;
								if (crossTableAction != null)
								{
									crossTableAction.CrossTable.SourceTable = module.ModelObjects.FindTableByKey(crossTableAction.CrossTable.SourceTableName);
								}
								else
								{
									// Only actions that are not derive, chart or cross table
									// actions and have exactly two inputs get a second table.
									if (current3.InputCount == 2)
									{
										current3.SecondTable = module.ModelObjects.FindTableByKey(current3.SecondTableName);
									}
								}
							}
						}
						// Each action is validated after its references are resolved.
						current3.ValidateProperties();
					}
				}
			}
			foreach (ReportModelObject current5 in module.Report.ReportModelObjects)
			{
				current5.ModelObject = module.ModelObjects.FindByKey(current5.ModelObjectName);
			}
			foreach (ReportPage current6 in module.Report.Pages)
			{
				foreach (ReportImage current7 in current6.ReportObjects.OfType<ReportImage>())
				{
					if (!string.IsNullOrEmpty(current7.SerializedImage))
					{
						// Reverses the Base64 step in SerializeModule for each image that has
						// data.
						current7.Image = WpfUtil.ByteArrayToBitmap(Convert.FromBase64String(current7.SerializedImage), BitmapScalingMode.HighQuality);
					}
				}
			}
			this.InsertModule(module, s, true);
			return module;
		}
		public bool IsShown()
		{
			return this.isShown;
		}
		/// <summary>
		/// The expand and collapse handlers also call this, so the icon is set only when its state
		/// differs from e. Header and module panel are shown or hidden together.
		/// </summary>
		public void SetShown(bool e)
		{
			this.isShown = e;
			if (this.sideToggleIcon.tzh() != e)
			{
				this.sideToggleIcon.tzi(e);
			}
			WpfUtil.SetVisibility(this.isShown, 
				new UIElement[]
			{
				this.headerGrid,
				this.modulePanel
			});
		}
		/// <summary>
		/// Visibility is updated before Shown or Hidden is raised, so handlers see the panel's new
		/// state.
		/// </summary>
		private void SideToggleIcon_Expanded(object e, EventArgs s)
		{
			this.SetShown(true);
			this.RaiseShown();
		}
		private void SideToggleIcon_Collapsed(object e, EventArgs s)
		{
			this.SetShown(false);
			this.RaiseHidden();
		}
		/// <summary>
		/// Runs in the constructor after InitializeComponent so the ModuleContextMenu resource is
		/// available. The three menu items are found by name inside it.
		/// </summary>
		private void InitializeContextMenu()
		{
			this.moduleContextMenu = (ContextMenu)this.FindResource("ModuleContextMenu");
			this.pasteModuleMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.moduleContextMenu, "PasteModuleMenuItem");
			this.deleteModuleMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.moduleContextMenu, "DeleteModuleMenuItem");
			this.changeStartModuleMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.moduleContextMenu, "ChangeStartModuleMenuItem");
		}
		/// <summary>
		/// Items are enabled for the module under the menu, its PlacementTarget, not for the
		/// selection. Delete and change start are both off for the start module.
		/// </summary>
		private void ModuleContextMenu_Opened(object e, RoutedEventArgs s)
		{
			ModuleItemControl itemControl = this.moduleContextMenu.PlacementTarget as ModuleItemControl;
			if (itemControl != null)
			{
				this.pasteModuleMenuItem.IsEnabled = this.CanPaste();
				this.deleteModuleMenuItem.IsEnabled = this.CanDeleteModule(itemControl.ikm());
				this.changeStartModuleMenuItem.IsEnabled = this.IsNotStartModule(itemControl.ikm());
			}
		}
		private void ModuleContextMenu_Closed(object e, RoutedEventArgs s)
		{
			// Clearing the target makes the type test in Opened fail until an item control sets a
			// new one.
			this.moduleContextMenu.PlacementTarget = null;
			this.moduleContextMenu.Placement = PlacementMode.Mouse;
		}
		/// <summary>
		/// Works on the selected module's item control, not the menu's placement target.
		/// </summary>
		private void RenameMenuItem_Click(object e, RoutedEventArgs s)
		{
			ModuleItemControl itemControl = this.GetSelectedItemControl();
			if (itemControl != null)
			{
				itemControl.ikr();
			}
		}
		private void DuplicateMenuItem_Click(object e, RoutedEventArgs s)
		{
			this.DuplicateSelectedModule();
		}
		private void CopyMenuItem_Click(object e, RoutedEventArgs s)
		{
			this.CopySelectedModule();
		}
		private void PasteMenuItem_Click(object e, RoutedEventArgs s)
		{
			this.PasteModuleAfter(this.GetSelectedModule());
		}
		private void ChangeStartModuleMenuItem_Click(object e, RoutedEventArgs s)
		{
			this.SetSelectedAsStart();
		}
		private void DeleteMenuItem_Click(object e, RoutedEventArgs s)
		{
			this.DeleteSelectedModule();
		}
		public event EventHandler Shown;
		public event EventHandler Hidden;
		/// <summary>
		/// The delegate is copied to a local first so the null check and the call use the same
		/// value. Hidden below follows the same pattern.
		/// </summary>
		protected void RaiseShown()
		{
			EventHandler shown = this.Shown;
			if (shown != null)
			{
				shown(this, EventArgs.Empty);
			}
		}
		protected void RaiseHidden()
		{
			EventHandler hidden = this.Hidden;
			if (hidden != null)
			{
				hidden(this, EventArgs.Empty);
			}
		}
	}
}
