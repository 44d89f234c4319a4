/*
 * Edits a module's parameters in a modal dialog. The edits are made on a clone of the loaded
 * module's collection, and that clone is written back through ApplyParameters only when the user
 * accepts or confirms on closing. A list view and a parameter editor stay in sync through the
 * list's selection callbacks; UpdateUiState recomputes visibility and enablement after every
 * change. Copy and paste carry parameters as XML under a custom clipboard format. ApplyParameters
 * is static: it records an undo entry, re-evaluates the parameters, invalidates dependent actions,
 * refreshes the shell and raises the static ParametersChanged event, which is shared by every
 * subscriber.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Parameters;

namespace App
{
    internal sealed partial class ParametersDialog
    {
        // EVENTS
        //
        private static event EventHandler ParametersChanged;

        // FIELDS
        //
        private ParameterCollection parameters;
        /// <summary>
        /// The context menu and its two items are pulled from resources once, in
        /// InitializeParameterContextMenu, and the menu is handed to the list in
        /// InitializeListView.
        /// </summary>
        private ContextMenu parametersContextMenu;
        private MenuItem cutMenuItemLstView;
        private MenuItem pasteMenuItemLstView;
        /// <summary>
        /// Cleared by the OK and Cancel paths so that OnClosing skips its unsaved-changes prompt.
        /// It stays true for Escape and for the window's close button, so those paths do prompt.
        /// </summary>
        private bool PerformSaveParametersWorkOnClosing = true;

        // METHODS
        //
        public ParametersDialog()
        {
            // The order matters: InitializeParameterContextMenu has to run before
            // InitializeListView, because the list is given the menu field that it sets.
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.ThisWindow_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(this.ThisWindow_SizeChanged);
            this.PopulateParameterTypesComboBoxItemCollection(this.typeSelector.Menu.Items);
            this.PopulateParameterTypesComboBoxItemCollection(this.insertMenuItem.Items);
            this.InitializeParameterContextMenu();
            this.InitializeListView();
            this.InitializeMinMaxButtons();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // These are set after base initialization so they override whatever the XAML declared
            // for resizing and sizing.
            base.ResizeMode = ResizeMode.CanResizeWithGrip;
            base.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            bool flag = true;
            if (this.PerformSaveParametersWorkOnClosing)
            {
                bool caseListDirty = this.parameterEditor.CaseListDirty;
                // The prompt appears only if the editor reports unsaved case-list edits or the
                // working copy differs from the module's parameters under ParameterComparer.
                if (caseListDirty || this.ParameterCollectionHasChangedFromCurrentValue())
                {
                    bool? answer = Dialogs.ShowEx("delParams", (Window)null);
                    // The answer has three states. Null (the dialog was dismissed) cancels
                    // closing, true applies the changes, and false closes without saving.
                    if (!answer.HasValue)
                    {
                        e.Cancel = true;
                        return;
                    }
                    if (answer == flag)
                    {
                        // Invalid editor properties block closing only when the case list is
                        // dirty; otherwise applying proceeds.
                        if (caseListDirty && !this.parameterEditor.EssentialsPropertiesAreValid())
                        {
                            e.Cancel = true;
                            return;
                        }
                        if (!ApplyParameters(ModuleContext.GetLoadedModule(), this.parameters))
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
            }
            // The window placement is saved only on paths that do not cancel the close.
            this.SaveMinMaxStateOfWindow();
            base.OnClosing(e);
            return;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape goes through Close and therefore through OnClosing, so unsaved changes
                // still trigger the prompt.
                base.Close();
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
            return;
        }

        private void ThisWindow_Loaded(object sender, EventArgs e)
        {
            try
            {
                WpfUtil.RemoveWindowMinimizeButton((Window)this);
                // Cloning means every edit in the dialog touches only this copy until
                // ApplyParameters replaces the module's collection.
                this.parameters = ModuleContext.GetLoadedModule().Parameters.Clone();
                this.parameterEditor.Initialize(this.parameters);
                this.RefreshParameterList();
            }
            catch (Exception exception1)
            {
                // If loading fails, parameters stays null, and later members that use it would
                // throw.
                this.PresentError(exception1, (Window)null);
            }
            return;
        }

        private void ThisWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list column is limited to whatever space the preview column leaves, minus 300
            // for the other content. Example: a 1000-wide window with a 400-wide preview column
            // gives a maximum of 300.
            double num = e.NewSize.Width - this.previewColumn.ActualWidth - 300;
            this.listColumn.MaxWidth = num;
            // Shrinks the column only when it is already wider than the new maximum; a narrower
            // column keeps its width.
            if (this.listColumn.ActualWidth > num)
            {
                this.listColumn.Width = new GridLength(num);
            }
            return;
        }

        private void DeleteParameters_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteParameters();
            return;
        }

        private void CopyParameter_Click(object sender, RoutedEventArgs e)
        {
            this.CopySelectedToClipboard();
            return;
        }

        private void PasteParameters_Click(object sender, RoutedEventArgs e)
        {
            this.PasteFromClipboard();
            return;
        }

        private void InsertFromList_Click(object sender, RoutedEventArgs e)
        {
            // The picker edits this.parameters directly. It returns true only when something
            // changed, and only then is the list refreshed.
            if (ParameterPicker<ParameterBase>.Pick(this.parameters, "Name", null, "Parameters", new Func<ParameterBase, ImageSource>(ParameterComboBoxItem.GetParameterImage), new Func<ParameterBase, string>(this.FormatParameterTooltip), this))
            {
                this.RefreshParameterList();
            }
            return;
        }

        private void ParameterEditor_Changed(object sender, EventArgs e)
        {
            this.RefreshParameterList();
            return;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The current parameter's essential properties are validated first, but only when the
            // editor actually holds a parameter.
            if ((this.parameterEditor.DstParam == null) || this.parameterEditor.EssentialsPropertiesAreValid())
            {
                // If ApplyParameters fails, it has already reported the error and the dialog stays open.
                if (!this.SaveParameterCollection())
                {
                    return;
                }
                // Cleared before DialogResult is set, because setting DialogResult closes the
                // window and runs OnClosing, which would otherwise prompt again.
                this.PerformSaveParametersWorkOnClosing = false;
                this.DialogResult = true;
            }
            return;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Skips the save prompt, so all edits in the clone are thrown away.
            this.PerformSaveParametersWorkOnClosing = false;
            this.DialogResult = false;
            return;
        }

        private void RefreshParameterList()
        {
            // The items are reset from the collection before refreshing, so additions and removals
            // made directly on this.parameters appear.
            this.parameterList.SetItems(this.parameters);
            this.parameterList.RefreshItems();
            this.UpdateUiState();
            return;
        }

        private void UpdateUiState()
        {
            // GetSelectedParameter returns null when several items are selected, so a
            // multi-selection shows the empty-list text instead of the editor.
            WpfUtil.SetVisibility(this.GetSelectedParameter() == null, new UIElement[] {this.emptyListText});
            WpfUtil.SetVisibility(this.GetSelectedParameter() != null, new UIElement[] {this.parameterEditor});
            WpfUtil.EnableControls(this.parameterList.HasSelection(), new UIElement[] {this.editButtonHost});
            WpfUtil.EnableControls(this.CanCopyParameters(), new UIElement[] {this.deleteButton});
            WpfUtil.EnableControls(this.CanPasteParameters(), new UIElement[] {this.pasteButton, this.pasteMenuItem});
            WpfUtil.EnableControls(this.parameters.Count > 1, new UIElement[] {this.moveUpButton, this.insertFromListMenuItem});
            return;
        }

        private void AddParameterWithType(Type parameterType)
        {
            try
            {
                // Adding is blocked while the parameter being edited is invalid, which is the same
                // rule CanSelectParameterDetailedPage applies to selection changes.
                if ((this.parameterEditor.DstParam != null) && !this.parameterEditor.EssentialsPropertiesAreValid())
                {
                    return;
                }
                ParameterBase parameter = ParameterBase.Create(parameterType);
                // The new name is made unique against the names already in the collection,
                // starting from the type's default name.
                parameter.Name = ParameterNames.NewUniqueName(parameter.NewParameterName, this.parameters.Names, false);
                this.parameters.Add(parameter);
                this.parameterList.ClearSelection(false);
                // Selecting the new item triggers the list's selection callbacks, which load it
                // into the editor.
                this.parameterList.SelectedItem = parameter;
            }
            catch (Exception exception1)
            {
                this.PresentError(exception1, (Window)null);
            }
            return;
        }

        private void DeleteParameters()
        {
            try
            {
                List<ParameterBase> selected = this.GetSelectedParameters();
                // Example: one selected parameter named P asks 'Delete parameter "P"?', while
                // three selected ask "Delete 3 parameters?".
                string question = (selected.Count == 1) ? ("Delete parameter \"" + this.GetSelectedParameter().Name + "\"?") : string.Format("Delete {0} parameters?", selected.Count);
                if (Dialogs.Confirm(question, (Window)null))
                {
                    // The validation callback is detached while items are removed, so that
                    // CanSelectParameterDetailedPage cannot veto the selection moves the removals
                    // cause; it is attached again once the editor has been reloaded.
                    this.parameterList.SelectedIndexChanged = null;
                    foreach (ParameterBase parameter in selected)
                    {
                        this.parameterList.RemoveItem(parameter, false);
                    }
                    this.parameterList.UpdateSelectionAfterRemove();
                    // Called directly because the NewSelectedItem callback is not relied on during
                    // the removal; this reloads the editor and the UI state.
                    this.ListView_NewSelectedParameter();
                    this.parameterList.SelectedIndexChanged = new Func<int, bool>(this.CanSelectParameterDetailedPage);
                }
            }
            catch (Exception exception1)
            {
                this.PresentError(exception1, (Window)null);
            }
            return;
        }

        private bool SaveParameterCollection()
        {
            return ApplyParameters(ModuleContext.GetLoadedModule(), this.parameters);
        }

        public ParameterBase GetSelectedParameter()
        {
            // Returns null both when nothing is selected and when more than one item is selected.
            if ((this.parameterList.SelectedItem == null) || !this.parameterList.HasSingleSelection(false))
            {
                return null;
            }
            return (ParameterBase)this.parameterList.SelectedItem;
        }

        public void SetSelectedParameter(ParameterBase parameter)
        {
            this.parameterList.SelectedItem = parameter;
            this.UpdateUiState();
            return;
        }

        public List<ParameterBase> GetSelectedParameters()
        {
            return this.parameterList.SelectedItems.Cast<ParameterBase>().ToList<ParameterBase>();
        }

        private bool ParameterCollectionHasChangedFromCurrentValue()
        {
            // ParameterComparer is used in place of default equality, so the cloned instances
            // compare by what the comparer checks rather than by reference.
            return (this.parameters.SequenceEqual<ParameterBase>(ModuleContext.GetLoadedModule().Parameters, new ParameterComparer(false)) == false);
        }

        private void PopulateParameterTypesComboBoxItemCollection(ItemCollection itemCollection)
        {
            // The same builder fills both the type selector menu and the insert menu, so the two
            // offer identical types in the same order.
            this.AddParameterItem(itemCollection, "mi_Text", typeof(TextParameter));
            this.AddParameterItem(itemCollection, "mi_FilePath", typeof(FilePathParameter));
            this.AddParameterItem(itemCollection, "mi_FolderPath", typeof(FolderPathParameter));
            this.AddParameterItem(itemCollection, "mi_Date", typeof(DateParameter));
            itemCollection.Add(new Separator());
            this.AddParameterItem(itemCollection, "mi_Calculated", typeof(CalculatedParameter));
            return;
        }

        private void AddParameterItem(ItemCollection itemCollection, string content, Type paramType)
        {
            // The parameter type travels as the menu item's Tag, and ParameterType_Click reads it
            // back from there.
            ParameterTypeMenuItem item1 = ControlFactory.CreateThemedMenuItem(content, ParameterComboBoxItem.GetParameterImage(paramType), null, paramType, new RoutedEventHandler(this.ParameterType_Click));
            item1.Template = (ControlTemplate)this.FindResource("parameterMenuItemTemplate");
            itemCollection.Add(item1);
            return;
        }

        private void ParameterType_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the Type that AddParameterItem stored, so this cast matches what was
            // set.
            Type tag = (Type)((MenuItem)sender).Tag;
            this.AddParameterWithType(tag);
            return;
        }

        private void InitializeParameterContextMenu()
        {
            this.parametersContextMenu = (ContextMenu)this.FindResource("parametersContextMenu");
            this.cutMenuItemLstView = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.parametersContextMenu, "cutMenuItem");
            this.pasteMenuItemLstView = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.parametersContextMenu, "deleteMenuItem");
            return;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            this.UpdateUiState();
            return;
        }

        private void InitializeListView()
        {
            this.parameterList.ItemContextMenu = this.parametersContextMenu;
            this.parameterList.ItemBrush = "CommonDialogListBoxItemBrush";
            this.parameterList.ParameterGenerator.Add(new ParameterGenParams("Name", "Name", 150));
            ParameterGenParamsCollection columns = this.parameterList.ParameterGenerator;
            ParameterGenParams valueColumn = new ParameterGenParams("InitialValue", "Value", 200);
            valueColumn.CellForegroundBrush = Brushes.Gray;
            columns.Add(valueColumn);
            // The list asks this callback before a selection change, and a false result keeps the
            // current selection while the editor holds invalid data.
            this.parameterList.SelectedIndexChanged += new Func<int, bool>(this.CanSelectParameterDetailedPage);
            this.parameterList.NewSelectedItem += new Action(this.ListView_NewSelectedParameter);
            // The icon and tooltip formatters index this.parameters by row, so they assume the
            // list rows are in the collection's order.
            this.parameterList.IconFormatter = new Func<int, ImageSource[]>(this.GetParameterIcon);
            this.parameterList.ToolTipFormatter = new Func<int, int, string>(this.FormatParameterTooltip);
            return;
        }

        private void ListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                this.DeleteParameters();
                e.Handled = true;
            }
            return;
        }

        private ImageSource[] GetParameterIcon(int i)
        {
            return new ImageSource[] {ParameterComboBoxItem.GetParameterImage(this.parameters[i])};
        }

        private string FormatParameterTooltip(int i, int j)
        {
            return this.FormatParameterTooltip(this.parameters[i]);
        }

        private string FormatParameterTooltip(ParameterBase param)
        {
            return param.Description;
        }

        /// <summary>
        /// The target index is ignored; the only question is whether the parameter being left is
        /// valid.
        /// </summary>
        private bool CanSelectParameterDetailedPage(int i)
        {
            return ((this.parameterEditor.DstParam == null) || this.parameterEditor.EssentialsPropertiesAreValid());
        }

        private void ListView_NewSelectedParameter()
        {
            // Setting DstParam to null on a multi-selection or an empty selection clears the
            // editor.
            this.parameterEditor.DstParam = this.GetSelectedParameter();
            this.parameterEditor.Initialize(this.parameters);
            this.UpdateUiState();
            return;
        }

        private bool CanCopyParameters()
        {
            return this.parameterList.HasSelection();
        }

        private bool CanPasteParameters()
        {
            // Paste is enabled only when the clipboard holds the custom XML format that
            // CopySelectedToClipboard writes.
            return Clipboard.ContainsData("xmlSelectedObjectClipboardFormat");
        }

        public void CopySelectedToClipboard()
        {
            if (!this.CanCopyParameters())
            {
                return;
            }
            try
            {
                XDocument document1 = new XDocument();
                document1.Add(new XElement("Parameters"));
                foreach (ParameterBase base1 in this.GetSelectedParameters())
                {
                    // Each parameter is saved under an element named after its runtime type, which
                    // is the name PasteFromClipboard hands to ParameterBase.Create to rebuild it.
                    document1.Root.Add(base1.Save(base1.GetType().Name));
                }
                string text1 = document1.ToString();
                ClipboardService.SetData("xmlSelectedObjectClipboardFormat", text1, null);
                this.UpdateUiState();
            }
            catch (Exception exception1)
            {
                ErrorLogger.EngineCodingError(exception1, null);
                Dialogs.Show("An unexpected error occurred during the save operation." + Environment.NewLine + exception1.Message);
            }
            return;
        }

        public void PasteFromClipboard()
        {
            try
            {
                if (!this.CanPasteParameters())
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                // A local name list grows with each pasted item, so several pasted parameters with
                // the same name each get a distinct name from the existing ones and from one
                // another.
                List<string> list1 = this.parameters.Names.ToList<string>();
                this.parameterList.ClearSelection(false);
                foreach (XElement element1 in XDocument.Parse(Clipboard.GetData("xmlSelectedObjectClipboardFormat").ToString()).Root.Elements())
                {
                    ParameterBase base1 = ParameterBase.Create(element1.Name.ToString());
                    // Elements whose names ParameterBase.Create cannot turn into a parameter are
                    // skipped silently.
                    if (base1 != null)
                    {
                        base1.Read(element1);
                        base1.Name = ParameterNames.NewUniqueName(base1.Name, list1, false);
                        this.parameters.Add(base1);
                        list1.Add(base1.Name);
                        this.parameterList.SelectedItems.Add(base1);
                    }
                }
                // The wait cursor is reset on both the success and error paths.
                Mouse.OverrideCursor = null;
            }
            catch (Exception exception1)
            {
                Mouse.OverrideCursor = null;
                ErrorLogger.EngineCodingError(exception1, null);
                Dialogs.Show("Error while pasting parameters." + Environment.NewLine + exception1.Message);
            }
            finally
            {
                // Runs even after an error, so any parameters pasted before the failure stay
                // selected, and the first of them is scrolled into view.
                if (this.parameterList.SelectedItems.Cast<object>().Any<object>())
                {
                    this.parameterList.SelectedItem = this.parameterList.SelectedItems.Cast<object>().First<object>();
                    this.parameterList.ScrollIntoView(this.parameterList.SelectedItem, false);
                }
            }
            return;
        }

        private void InitializeMinMaxButtons()
        {
            WindowPlacement.AddMinimizableResizeButtonsToWindow(this, ModuleContext.GetApplicationSettings().ParametersDialogLocationAndSize, false);
            return;
        }

        private void SaveMinMaxStateOfWindow()
        {
            WindowPlacement.SaveMinimizableResizeButtonWindowSettings(this, ModuleContext.GetApplicationSettings().ParametersDialogLocationAndSize);
            return;
        }

        public static bool ShowParametersDialog()
        {
            bool flag = true;
            // Returns true only when DialogResult was set to true, which happens on the OK path.
            // Closing by Escape or the close button returns false even if changes were applied
            // while closing.
            return (new ParametersDialog().ShowDialog() == flag);
        }

        public static bool ApplyParameters(Module module, ParameterCollection newParameters)
        {
            try
            {
                ModuleChangeSet changes = new ModuleChangeSet(module);
                // With no difference under ParameterComparer nothing is recorded, nothing below
                // runs, and the method still returns true.
                if (!newParameters.SequenceEqual<ParameterBase>(module.Parameters, new ParameterComparer(false)))
                {
                    changes.RecordChange("Parameters", module.Parameters, newParameters);
                }
                if (changes.HasChanges())
                {
                    ErrorLogger.LogChangeSet(changes);
                    // The removed and changed parameters are worked out from the old collection
                    // before it is replaced.
                    List<ParameterBase> removedParameters = ParameterNames.GetRemovedParameters(module.Parameters, newParameters);
                    List<ParameterBase> changedParameters = ParameterNames.GetChangedParameters(module.Parameters, newParameters);
                    Model oldModel = new Model(module);
                    string[] affectedNames = removedParameters.Concat<ParameterBase>(changedParameters).Select<ParameterBase, string>(p => p.Name).ToArray<string>();
                    // Dependents are collected from a model of the old module, because removed
                    // parameters no longer exist once module.Parameters is replaced.
                    string[] dependentNames = Morph.Engine.Parameters.CollectDependentParameters(oldModel, affectedNames);
                    module.Parameters = newParameters;
                    Morph.Engine.Parameters.EvaluateInModule(module);
                    // Each action's parameter-reference list is reset and rebuilt, so references
                    // to removed or renamed parameters are dropped.
                    module.Actions.ForEach(action =>
                    {
                        action.RefParameterNames = new List<string>();
                        action.CollectParameterNames();
                    });
                    // A new model is built after the replacement, so invalidation runs against the
                    // updated module.
                    Model newModel = new Model(module);
                    foreach (string dependentName in dependentNames)
                    {
                        ModelServices.InvalidateParameterDependentActions(newModel, dependentName);
                    }
                    module.CallersRequireRecalculation = true;
                    MorphUtil.ValidateActionProperites(module);
                    // The undo record is pushed only after every model update above has succeeded.
                    ChangeHistory.Push(new UndoRecord(changes, null));
                    ModuleContext.GetShell().UpdateActionList();
                    ModuleContext.GetShell().UpdateParameterList();
                    OnChanged(null, EventArgs.Empty);
                    // Auto-run applies only to the module currently loaded in the shell, and only
                    // when that module has AutoRun set.
                    if ((module == ModuleContext.GetLoadedModule()) && module.AutoRun)
                    {
                        AutoRunner.RunModule();
                    }
                }
                return true;
            }
            catch (Exception exception1)
            {
                // Any failure is shown to the user and reported as false; callers keep the dialog
                // open in that case.
                ModuleContext.ShowError(exception1, null);
                return false;
            }
        }

        public static void AddChangedHandler(EventHandler handler)
        {
            ParametersChanged += handler;
            return;
        }

        public static void RemoveChangedHandler(EventHandler handler)
        {
            ParametersChanged -= handler;
            return;
        }

        protected static void OnChanged(object sender, EventArgs e)
        {
            // The delegate is copied to a local before the null check, so a handler removed
            // between the check and the call cannot cause a null invocation.
            EventHandler handler = ParametersChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
            return;
        }
    }
}
