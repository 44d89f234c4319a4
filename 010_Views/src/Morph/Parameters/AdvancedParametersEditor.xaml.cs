/*
 * Code-behind for a WPF editor that shows a ParameterCollection as a list beside a
 * single-parameter editor (ctlEditor), and lets the user add, hide, reorder, copy and paste
 * parameters. Buttons, menu items and the Delete key are registered by name with a
 * ShortcutManager. Its status requests go to commandManager_CommandCanExecute, and its triggers
 * are sent on to the action methods. Initialize must run before most actions, because they read
 * the collection and provider it stores. A pending edit in ctlEditor is committed through Apply
 * before the selection moves, a parameter is added or a reorder starts, and each change ends in
 * EvaluateAndRefresh.
 */
#nullable disable
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Views;

namespace Morph.Parameters
{
    partial class AdvancedParametersEditor
    {
        /// <summary>
        /// These command names are shared by registration, the enablement switch and the execution
        /// switch. A name must match in all three places for its controls to enable and act.
        /// </summary>
        public const string NewCommandName = "New";
        public const string RemoveCommandName = "Remove";
        public const string ReorderCommandName = "Reorder";
        public const string PasteCommandName = "Paste";
        public const string CopyCommandName = "Copy";
        public const string CopyParameterCommandName = "CopyParameter";
        public const string CopyNameCommandName = "CopyName";
        public const string CopyValueCommandName = "CopyValue";

        /// <summary>
        /// Maps each command name to its triggering controls and gestures. It is public so a host
        /// can reach it, and Close clears it.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();
        /// <summary>
        /// The live collection that the list displays and the editor changes in place; Initialize
        /// sets it.
        /// </summary>
        private ParameterCollection _parameters;
        /// <summary>
        /// Supplies the stored parameters that HasChanges compares the live collection against.
        /// </summary>
        private ParameterEditorBase _parametersProvider;

        public AdvancedParametersEditor()
        {
            InitializeComponent();
            InitializeCommands();
        }

        /// <summary>
        /// Set by the host and invoked after each successful apply, add, hide and paste, so
        /// dependent values can be recomputed. A null callback is skipped.
        /// </summary>
        public Action EvaluateCallback { get; set; }

        #region Commands

        /// <summary>
        /// Remove is the only command that also gets a keyboard gesture, the Delete key. The host
        /// element and both handlers are attached before the first UpdateCommands, so the initial
        /// status pass already uses the enablement switch.
        /// </summary>
        private void InitializeCommands()
        {
            CommandManager.Register(NewCommandName, btnNew, null);
            CommandManager.Register(RemoveCommandName, new UIElement[] { btnRemove, mnuRemove },
                new KeyGesture(Key.Delete));
            CommandManager.Register(ReorderCommandName, new UIElement[] { btnReorder, cmnuReorder });
            CommandManager.Register(PasteCommandName, new UIElement[] { btnPaste, cmnuPaste });
            CommandManager.Register(CopyCommandName, btnCopy, null);
            CommandManager.Register(CopyParameterCommandName, new UIElement[] { mnuCopyParameter, cmnuCopyParameter });
            CommandManager.Register(CopyNameCommandName, new UIElement[] { mnuCopyName, cmnuCopyName });
            CommandManager.Register(CopyValueCommandName, new UIElement[] { mnuCopyValue, cmnuCopyValue });
            CommandManager.SetHostElement(this);
            CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
            CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);
            UpdateCommands();
        }

        /// <summary>
        /// Re-queries the status of every registered command. It is called after changes to the
        /// selection, clipboard or collection so that enabled states stay current.
        /// </summary>
        public void UpdateCommands()
        {
            CommandManager.RequestAll();
        }


        /// <summary>
        /// SetIsHandled carries whether the named command is currently allowed. New and any
        /// unlisted name are always enabled. Copy and CopyParameter share the same test, so both
        /// need at least one selected row.
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            switch (e.GetMessage())
            {
                case NewCommandName:
                    e.SetIsHandled(true);
                    break;
                case RemoveCommandName:
                    e.SetIsHandled(CanRemove);
                    break;
                case ReorderCommandName:
                    e.SetIsHandled(CanReorder);
                    break;
                case PasteCommandName:
                    e.SetIsHandled(CanPaste);
                    break;
                case CopyCommandName:
                    e.SetIsHandled(CanCopyParameters);
                    break;
                case CopyParameterCommandName:
                    e.SetIsHandled(CanCopyParameters);
                    break;
                case CopyNameCommandName:
                    e.SetIsHandled(CanCopyName);
                    break;
                case CopyValueCommandName:
                    e.SetIsHandled(CanCopyValue);
                    break;
                default:
                    e.SetIsHandled(true);
                    break;
            }
        }

        /// <summary>
        /// New and Copy have no case here, so triggering them by name does nothing in this handler.
        /// Adding a parameter goes through the New menu items' click handler instead.
        /// </summary>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                case PasteCommandName:
                    PasteParameters();
                    break;
                case ReorderCommandName:
                    Reorder();
                    break;
                case RemoveCommandName:
                    RemoveSelectedParameters();
                    break;
                case CopyParameterCommandName:
                    CopySelectedParameters();
                    break;
                case CopyNameCommandName:
                    CopyName();
                    break;
                case CopyValueCommandName:
                    CopyValue();
                    break;
            }
        }

        #endregion

        /// <summary>
        /// The toolbar and context New menus are filled with the same parameter types before the
        /// list is set up and the collection is handed to the editor. An exception goes to the
        /// global handler rather than to the caller, and any fields already assigned keep their
        /// values.
        /// </summary>
        public void Initialize(ParameterCollection parameters, ParameterEditorBase parametersProvider)
        {
            try
            {
                _parameters = parameters;
                _parametersProvider = parametersProvider;
                InitializeNewMenu(btnNew.Menu.Items);
                InitializeNewMenu(cmnuNew.Items);
                InitializeParameterList();
                ctlEditor.Parameters = _parameters;
                ShowParameters();
            }
            catch (Exception exc)
            {
                Global.HandleException(exc, null, null);
            }
        }

        /// <summary>
        /// Releases the command registrations when the editor is torn down.
        /// </summary>
        public void Close()
        {
            CommandManager.Clear3();
        }

        #region Size

        /// <summary>
        /// Reserves the splitter plus 350 pixels for the editor column. For example, with a new
        /// width of 1000 and a 5-pixel splitter, the list may be at most 645 wide, and a wider list
        /// is shrunk to 645. Math.Max keeps the limit at zero when the control is narrower than
        /// that.
        /// </summary>
        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double containerWidth = Math.Max(0, e.NewSize.Width - colSplitter.ActualWidth - 350);
            colList.MaxWidth = containerWidth;
            if (colList.ActualWidth > containerWidth)
                colList.Width = new GridLength(containerWidth);
        }

        #endregion

        #region Reorder Parameters

        /// <summary>
        /// Reordering needs at least two parameters.
        /// </summary>
        private bool CanReorder => (_parameters != null) && _parameters.Count > 1;

        /// <summary>
        /// The pending edit is committed first, and if it is rejected the dialog never opens. The
        /// dialog lists the collection by Name with each parameter's image and description tooltip.
        /// The list is rebuilt only when the dialog returns true.
        /// </summary>
        private void Reorder()
        {
            if (!Apply()) return;
            Action doReorder = () =>
            {
                if (ListReorderDialog<ParameterBase>.Show(
                    _parameters,
                    nameof(ParameterBase.Name),
                    null,
                    Localizer.Localize("Parameter Order"),
                    ParameterComboBoxItem.GetParameterImage,
                    GetImageToolTip,
                    Window.GetWindow(this)))
                {
                    ShowParameters();
                }
            };
            doReorder();
        }

        #endregion

        #region Show Parameters

        /// <summary>
        /// Any property change in the editor rebinds the list, so the names and types it shows stay
        /// in step.
        /// </summary>
        private void ctlEditor_PropertyChanged(object sender, EventArgs e)
        {
            ShowParameters();
        }

        /// <summary>
        /// Rebinds the list and clears its selection, so afterwards ActiveParameter is null and
        /// SetAvailabilityOfControls hides the editor. Before Initialize the collection is null and
        /// nothing happens.
        /// </summary>
        public void ShowParameters()
        {
            if (_parameters is not null)
            {
                lvwItems.SetItemsSource(_parameters);
                lvwItems.SetSelectedItem(null);
                lvwItems.RefreshFocusVisuals();
                UpdateCommands();
                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// The message text is set only for the no-selection and multi-selection cases. The message
        /// and the editor are then shown as alternatives, depending only on whether ActiveParameter
        /// is set.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            if (CollectionUtil.IsListNullOrEmpty(SelectedParameters))
                tbMessage.Text = Localizer.Localize("No parameter selected");
            else if (SelectedParameters.Count > 1) // if multiple parameters are selected
                tbMessage.Text = Localizer.Localize("Multiple parameters selected");
            WpfUtil.SetVisibility(ActiveParameter == null, tbMessage);
            WpfUtil.SetVisibility(ActiveParameter != null, ctlEditor);
        }

        /// <summary>
        /// Returns without adding anything if a pending edit fails to apply. The new instance is
        /// named uniquely against the existing names, starting from its NewParameterName. The list
        /// is then moved to it and focused, and values are re-evaluated.
        /// </summary>
        private void AddNewParameter(Type type)
        {
            try
            {
                if (ctlEditor.Parameter != null)
                {
                    if (!Apply()) return;
                }
                ParameterBase newParameter = ParameterBase.Create(type);
                newParameter.Name = ContractsUtil.GetUniqueName(newParameter.NewParameterName, _parameters.Names, false);
                _parameters.Add(newParameter);
                lvwItems.SelectAllRows();
                lvwItems.SetSelectedItem(newParameter);
                lvwItems.FocusGrid();
                EvaluateAndRefresh();
            }
            catch (Exception exc)
            {
                Global.HandleException(exc, null, null);
            }
        }

        private bool CanRemove => lvwItems.HasSelectedItems();

        /// <summary>
        /// Confirms first, naming the parameter when only one is selected and giving the count
        /// otherwise. On Yes, the row predicate is cleared so the selection-changing check is not
        /// consulted while the selected rows are hidden. Values are then re-evaluated, the editor
        /// is synced to the resulting selection, and the predicate is set again.
        /// </summary>
        private void RemoveSelectedParameters()
        {
            try
            {
                var parameters = SelectedParameters;
                string msg = parameters.Count == 1 ?
                    string.Format(Localizer.Localize("Remove parameter {0}?"), ActiveParameter.Name) :
                    string.Format(Localizer.Localize("Remove {0} parameters?"), parameters.Count);
                bool ok = MessageDialogs.ConfirmYesNo(msg, this);
                if (ok)
                {
                    lvwItems.SetRowPredicate(null);
                    foreach (ParameterBase parameter in parameters)
                    {
                        lvwItems.UpdateRowVisibility(parameter, false);
                    }
                    EvaluateAndRefresh();
                    HandleSelectionChanged();
                    lvwItems.SetRowPredicate(HandleSelectionChanging);
                }
            }
            catch (Exception exc)
            {
                Global.HandleException(exc, null, null);
            }
        }

        /// <summary>
        /// Null unless the list has a selected item and also reports an item as selected; the
        /// getter casts the item to ParameterBase. The setter selects the item and then refreshes
        /// command state and control visibility.
        /// </summary>
        public ParameterBase ActiveParameter
        {
            get
            {
                if (lvwItems.GetSelectedItem() == null) return null;
                if (!lvwItems.IsItemSelected(false)) return null;
                return (ParameterBase)lvwItems.GetSelectedItem();
            }
            set
            {
                lvwItems.SetSelectedItem(value);
                UpdateCommands();
                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// Builds a new list from the current selection, so callers can iterate it while the list's
        /// own selection changes.
        /// </summary>
        public List<ParameterBase> SelectedParameters
        {
            get
            {
                return lvwItems.GetSelectedItems().Cast<ParameterBase>().ToList();
            }
        }

        #endregion

        /// <summary>
        /// True when the live collection differs from the provider's parameters in order or in
        /// content, as judged by ParameterComparer(false).
        /// </summary>
        private bool HasChanges
            => !_parameters.SequenceEqual(_parametersProvider.GetParameters(), new ParameterComparer(false));

        #region Evaluate

        /// <summary>
        /// Invalidating the layout lets the list redraw any values the callback changed.
        /// </summary>
        private void EvaluateAndRefresh()
        {
            EvaluateCallback?.Invoke();
            lvwItems.InvalidateLayout();
        }

        #endregion

        #region Apply / prompt

        /// <summary>
        /// True when there is nothing to commit or the editor accepted its changes, and only a
        /// successful commit triggers re-evaluation. False means the editor refused, which lets
        /// callers such as HandleSelectionChanging block the step they guard.
        /// </summary>
        public bool Apply()
        {
            if (ctlEditor.Parameter == null) return true; // nothing to apply
            if (ctlEditor.Apply())
            {
                EvaluateAndRefresh();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when nothing changed or the user chose No. Returns false when the user
        /// cancels or the commit fails, and true when the user chose Yes and any pending editor
        /// edit was applied. Collection-level changes need no Apply; they already live in the
        /// collection.
        /// </summary>
        public bool? PromptSaveChanges()
        {
            bool controlHasChanges = ctlEditor.HasChanges;
            if (controlHasChanges || HasChanges)
            {
                bool? result = MessageDialogs.ConfirmYesNoCancel(Localizer.Localize("Keep changes to parameters?"), this);
                if (result == null) return false;
                else if (result.Value)
                {
                    if (controlHasChanges)
                    {
                        bool ok = Apply();
                        if (!ok) return false;
                    }
                    return true;
                }
            }
            return null;
        }

        #endregion

        #region Settings

        /// <summary>
        /// The list column's width as a configuration string. The setter applies a parsed length
        /// through ConfigurationUtil's callback.
        /// </summary>
        public string ParametersAreaWidth
        {
            get { return ConfigurationUtil.GridLengthToString(colList.Width); }
            set
            {
                ConfigurationUtil.SetGridLengthFromString(value, gridLength =>
                {
                    colList.Width = gridLength;
                });
            }
        }

        #endregion

        #region New Parameter List

        /// <summary>
        /// Adds one entry per parameter type and places Calculated after a separator. Underscores
        /// mark access keys.
        /// </summary>
        private void InitializeNewMenu(ItemCollection items)
        {
            AddNewMenuItem(items, Localizer.Localize("_Text parameter"), typeof(TextParameter));
            AddNewMenuItem(items, Localizer.Localize("_File path parameter"), typeof(FilePathParameter));
            AddNewMenuItem(items, Localizer.Localize("_Folder path parameter"), typeof(FolderPathParameter));
            AddNewMenuItem(items, Localizer.Localize("_Date / time parameter"), typeof(DateParameter));
            AddNewMenuItem(items, Localizer.Localize("_Checkbox parameter"), typeof(CheckBoxParameter));
            AddNewMenuItem(items, Localizer.Localize("Fi_xed list parameter"), typeof(FixedListParameter));
            AddNewMenuItem(items, Localizer.Localize("Mu_ltiple choice parameter"), typeof(MultipleChoiceParameter));
            AddNewMenuItem(items, Localizer.Localize("_File upload selection parameter"), typeof(FileUploadsParameter));
            AddNewMenuItem(items, Localizer.Localize("Co_lumn selector parameter"), typeof(ColumnSelectorParameter));
            items.Add(new Separator());
            AddNewMenuItem(items, Localizer.Localize("_Calculated parameter"), typeof(CalculatedParameter));
        }

        /// <summary>
        /// The type goes into the item's Tag so newMenu_Click can read it back. The imageMenuItem
        /// template must be present in the control's resources, otherwise FindResource throws.
        /// </summary>
        private void AddNewMenuItem(ItemCollection items, string text, Type type)
        {
            IconMenuItem item = ControlFactory.CreateIconMenuItem(text, ParameterComboBoxItem.GetParameterImage(type), null, type, newMenu_Click);
            item.Template = (ControlTemplate)FindResource("imageMenuItem");
            items.Add(item);
        }

        /// <summary>
        /// Recovers the parameter type stored on the clicked item by AddNewMenuItem.
        /// </summary>
        private void newMenu_Click(object sender, RoutedEventArgs e)
        {
            Type type = (Type)((MenuItem)sender).Tag;
            AddNewParameter(type);
        }

        #endregion

        #region Parameter List

        /// <summary>
        /// Adds a Name column and a gray Type column bound to TypeName. The row predicate and empty
        /// action are combined with any delegates already set, so a selection change first has to
        /// pass Apply and then syncs the editor.
        /// </summary>
        private void InitializeParameterList()
        {
            lvwItems.SetEmptyText(Localizer.Localize(ResourceStrings.ResolveString(548529793)));
            lvwItems.Columns.Add(new ColumnSpec(Localizer.Localize(ResourceStrings.ResolveString(548616768)), nameof(ParameterBase.Name), 150));
            ColumnSpec typeColumn = new ColumnSpec(Localizer.Localize("Type"), "TypeName", 200);
            typeColumn.SetForeground(Brushes.Gray);
            lvwItems.Columns.Add(typeColumn);
            lvwItems.SetRowPredicate(lvwItems.GetRowPredicate() + new Func<int, bool>(HandleSelectionChanging));
            lvwItems.SetEmptyAction(lvwItems.GetEmptyAction() + new Action(HandleSelectionChanged));
            lvwItems.SetCellImages(GetImage);
            lvwItems.SetCellTextFormatter(GetImageToolTip);
        }

        /// <summary>
        /// Images and tooltips index straight into _parameters, so the list's row indexes must line
        /// up with positions in the collection.
        /// </summary>
        private ImageSource[] GetImage(int itemIndex)
        {
            return new ImageSource[] { ParameterComboBoxItem.GetParameterImage(_parameters[itemIndex]) };
        }

        private string GetImageToolTip(int itemIndex, int imageIndex)
        {
            return GetImageToolTip(_parameters[itemIndex]);
        }

        private string GetImageToolTip(ParameterBase parameter)
        {
            return parameter.Description;
        }

        /// <summary>
        /// Vetoes a selection change when the pending edit does not apply; the row index is not
        /// used.
        /// </summary>
        private bool HandleSelectionChanging(int itemIndex)
        {
            return Apply();
        }

        /// <summary>
        /// Points the editor at the active parameter (null when there is none), gives it the
        /// current collection, and then updates commands and visibility.
        /// </summary>
        private void HandleSelectionChanged()
        {
            ctlEditor.Parameter = ActiveParameter;
            ctlEditor.Parameters = _parameters;
            UpdateCommands();
            SetAvailabilityOfControls();
        }

        #endregion

        #region Copy and paste

        private bool CanCopyParameters => lvwItems.HasSelectedItems();
        /// <summary>
        /// Copying a name needs exactly one selected item that ActiveParameter also returns.
        /// </summary>
        private bool CanCopyName => lvwItems.HasSelectedItems() && lvwItems.GetSelectedItems().Count == 1 && ActiveParameter != null;

        /// <summary>
        /// A calculated parameter is judged by its evaluated Result, which must be Some and not
        /// Nothing. Any other parameter needs a non-empty Value.
        /// </summary>
        private bool CanCopyValue
        {
            get
            {
                if (!CanCopyName) return false;
                if (ActiveParameter is not CalculatedParameter calcParam)
                    return !string.IsNullOrEmpty(ActiveParameter.Value);
                else
                    return OptionExt.IsSome(calcParam.Result) && !calcParam.Result.Value.IsNothing;
            }
        }

        /// <summary>
        /// Enabled only when the clipboard holds data in this editor's custom format.
        /// </summary>
        private static bool CanPaste => Clipboard.ContainsData(ResourceStrings.ResolveString(548529785));

        /// <summary>
        /// Builds one XML element per selected parameter, saved under its runtime type name, and
        /// places the text on the clipboard in the custom format. PasteParameters can then recreate
        /// the types. Failures are logged and shown in a dialog instead of being thrown.
        /// </summary>
        public void CopySelectedParameters()
        {
            if (!CanCopyParameters) return;
            try
            {
                XDocument doc = new();
                doc.Add(new XElement(ResourceStrings.ResolveString(548589530)));
                var parameters = SelectedParameters;
                foreach (ParameterBase prm in parameters)
                {
                    doc.Root.Add(prm.Save(prm.GetType().Name));
                }
                string data = doc.ToString();
                ClipboardHelper.Copy(ResourceStrings.ResolveString(548529785), data, Window.GetWindow(this));
                UpdateCommands();
            }
            catch (Exception exc)
            {
                Loggers.Ui.Error(exc, "Error copying parameters");
                MessageDialogs.ShowError(string.Format(Localizer.Localize("Error copying parameters:\n\n{0}"), exc.Message), this);
            }
        }

        /// <summary>
        /// Copies the single active parameter's name as plain text.
        /// </summary>
        public void CopyName()
        {
            if (!CanCopyName) return;
            ClipboardHelper.Copy(ActiveParameter.Name, this);
            UpdateCommands();
        }

        /// <summary>
        /// Copies the string form of a calculated parameter's result, or the raw Value for any
        /// other parameter. CanCopyValue has already ensured the value is present.
        /// </summary>
        public void CopyValue()
        {
            if (!CanCopyValue) return;
            string value = ActiveParameter is CalculatedParameter calcParam ? calcParam.Result.Value.ToString() : ActiveParameter.Value;
            ClipboardHelper.Copy(value, this);
            UpdateCommands();
        }

        /// <summary>
        /// Each element under the clipboard XML root is turned back into a parameter by
        /// ParameterBase.Create, using the element name as the type, and Read then fills it in.
        /// Pasted parameters are added to the list's selected items. The finally block then makes
        /// the first selected item the list's current item, and the wait cursor is reset on both
        /// the success and the error path.
        /// </summary>
        public void PasteParameters()
        {
            try
            {
                if (!CanPaste) return;
                Mouse.OverrideCursor = Cursors.Wait;
                // A working copy of the names, extended inside the loop. If two pasted parameters
                // share a name, the second is checked against the first and still gets a distinct
                // name.
                List<string> names = _parameters.Names.ToList();
                lvwItems.SelectAllRows();
                string xmlText = Clipboard.GetData(ResourceStrings.ResolveString(548529785)).ToString();
                XDocument doc = XDocument.Parse(xmlText);
                foreach (XElement xEl in doc.Root.Elements())
                {
                    var prm = ParameterBase.Create(xEl.Name.ToString());
                    prm.Read(xEl);
                    if (prm is not null)
                    {
                        prm.Name = ContractsUtil.GetUniqueName(prm.Name, names, false);
                        _parameters.Add(prm);
                        names.Add(prm.Name);
                        lvwItems.GetSelectedItems().Add(prm);
                    }
                }
                EvaluateAndRefresh();
                Mouse.OverrideCursor = null;
                return;
            }
            catch (Exception exc)
            {
                Mouse.OverrideCursor = null;
                Loggers.Ui.Error(exc, "Error pasting parameters");
                MessageDialogs.ShowError(string.Format(Localizer.Localize("Error pasting parameters:\n\n{0}"), exc.Message), this);
            }
            finally
            {
                if (lvwItems.GetSelectedItems().Cast<object>().Any())
                {
                    lvwItems.SetSelectedItem(lvwItems.GetSelectedItems().Cast<object>().First());
                    lvwItems.SetItemSelected(lvwItems.GetSelectedItem(), false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Restores the list width and the column widths from the parameters dialog configuration;
        /// SaveSettings writes the same two values back.
        /// </summary>
        public void ReadSettings()
        {
            ParametersAreaWidth = Global.Configuration.ParametersDialogConfiguration.GetParameterListWidth();
            ColumnWidthConfiguration.ApplyColumnWidths(lvwItems, Global.Configuration.ParametersDialogConfiguration.GetListViewColumns());
        }

        public void SaveSettings()
        {
            Global.Configuration.ParametersDialogConfiguration.SetParameterListWidth(ParametersAreaWidth);
            ColumnWidthConfiguration.SaveColumnWidths(lvwItems, Global.Configuration.ParametersDialogConfiguration.GetListViewColumns());
        }
    }
}
