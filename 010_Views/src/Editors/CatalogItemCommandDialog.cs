/*
 * Provides a modal WPF dialog that edits one catalog item command: its name, target, action,
 * parameters and type-specific details. ShowEditDialog stores the item, command and new-command
 * flag before showing the window, and the Loaded handler then fills every control from them.
 * Changes stay in the controls until OK passes ValidateInput; only then does ApplyInput write them
 * back onto the same command object. When the target is a Tableau server item, its parameter names
 * are fetched asynchronously through a pooled server session. A single cancellation token source
 * is shared between that load, target changes and window closing, so a newer load or closing the
 * window cancels the older one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Global.Configuration;
using Morph.Properties;

namespace Editors
{
    /// <summary>
    /// Interaction logic for CatalogItemCommandDialog.xaml
    /// </summary>
    internal sealed partial class CatalogItemCommandDialog : DialogWindowBase
    {
        /// <summary>
        /// The catalog item that owns the command; its modules, result type, fields and parameter
        /// names feed the editors.
        /// </summary>
        private CatalogItem currentItem;
        /// <summary>
        /// The command being edited; it is written only by ApplyInput, and only after validation
        /// succeeds.
        /// </summary>
        private CatalogItemCommandBase currentCommand;
        private bool isNewCommand;

        /// <summary>
        /// Created in LoadViewContent, so it is null before the window's content is loaded.
        /// </summary>
        private CommandView commandView;
        /// <summary>
        /// Holds the action for non-module targets, which is shown read-only in actionDisplay; for
        /// module targets the combo box holds the action instead.
        /// </summary>
        private CatalogItemCommandActionType actionType;
        /// <summary>
        /// Token source of the parameter load in progress, or null when no load is running.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;

        public CatalogItemCommandDialog()
        {
            InitializeComponent();

            // Entries are added in this order, so index 0 is SameWindow; OnTargetChanged relies on
            // this when it picks a default.
            actionComboBox.AddItem(IconResolver.GetImage(Resources.CatalogItemCommandEditView_InitializeComponent_Same_window), CatalogItemCommandActionType.SameWindow.GetEnumDescription(), CatalogItemCommandActionType.SameWindow);
            actionComboBox.AddItem(IconResolver.GetImage(Resources.CatalogItemCommandEditView_InitializeComponent_New_window), CatalogItemCommandActionType.NewWindow.GetEnumDescription(), CatalogItemCommandActionType.NewWindow);
            actionComboBox.AddItem(IconResolver.GetImage(Resources.CatalogItemCommandEditView_InitializeComponent_System_default_application), CatalogItemCommandActionType.DefaultApplication.GetEnumDescription(), CatalogItemCommandActionType.DefaultApplication);
        }

        public CatalogItem GetCurrentItem()
        {
            return currentItem;
        }

        private void SetCurrentItem(CatalogItem value)
        {
            currentItem = value;
        }

        public CatalogItemCommandBase GetCurrentCommand()
        {
            return currentCommand;
        }

        private void SetCurrentCommand(CatalogItemCommandBase value)
        {
            currentCommand = value;
        }

        public bool GetIsNewCommand()
        {
            return isNewCommand;
        }

        private void SetIsNewCommand(bool value)
        {
            isNewCommand = value;
        }

        public FieldCollection GetItemFields()
        {
            // Returns null when no item has been set.
            return GetCurrentItem()?.Fields;
        }


        #region Override Methods


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            unchecked
            {
                // Manual sizing lets the size restored by RestoreWindowPlacement stand instead of
                // being recomputed from the content.
                SizeToContent = SizeToContent.Manual;
                ResizeMode = ResizeMode.CanResizeWithGrip;
            }
            RestoreWindowPlacement();
        }


        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Pending loads are cancelled first so that they do not try to update controls of a
            // closing window.
            CancelPendingOperations();
            SaveWindowPlacement();

            base.OnClosing(e);
        }


        #endregion


        #region Event Handling

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            unchecked
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);

                UpdateTitle();
                // Runs only after the window has loaded, when ShowEditDialog has already set the
                // item and command.
                LoadViewContent();
            }
        }

        private void UpdateTitle()
        {
            string label1 = unchecked(GetIsNewCommand() ? Resources.CatalogItemCommandEditView_EditCatalogItemCommand_New : Resources.CatalogItemCommandEditView_EditCatalogItemCommand_Edit);
            // The title is built from the new/edit label, a separator resource, the command's type
            // name and a suffix resource.
            Title = label1 + Resources.CatalogItemCommandEditView_CatalogItemCommandEditView_ + GetCurrentCommand().TypeName + Resources.CatalogItemCommandEditView_CatalogItemCommandEditView__Command;
        }


        private void CheckUsability()
        {
            unchecked
            {
                // Warns only when the target is a module and the item has no non-default modules
                // to choose from.
                if (CollectionUtil.IsListNullOrEmpty(targetSelector.GetModuleNames()) && GetTarget().TargetType == CatalogItemCommandTargetType.Module)
                {
                    usabilityMessage.Text = Resources.CatalogItemCommandEditView_CheckUsability_The_selected_target_module_is_not_available_;
                }
                else
                {
                    usabilityMessage.Text = string.Empty;
                }
            }
        }

        private async void LoadViewContent()
        {
            unchecked
            {
                // Default modules are excluded, so only the item's other modules can be chosen as
                // targets.
                targetSelector.SetModuleNames(GetCurrentItem().ModuleInfo.Where(d => !d.IsDefault).Select(d => d.ModuleName).ToList());
                SetCommandName(GetCurrentCommand().Name);
                // The target is set before the action because SetAction decides by the target type
                // where to store the action.
                SetTarget(GetCurrentCommand().Target.Clone());
                SetAction(GetCurrentCommand().Action);

                // Target parameter names are loaded before the parameters editor is configured and
                // given the command's parameters.
                await LoadParametersAsync();

                // General commands have no current row or column, so the current-item value type
                // is disabled for them.
                parametersEditor.SetCurrentItemEnabled(!(GetCurrentCommand() is CatalogItemGeneralCommand));
                parametersEditor.SetIsDatasetResult(GetCurrentItem().ResultType == CatalogResultType.Dataset);
                parametersEditor.SetFieldNames(GetItemFields()?.FieldNames);
                parametersEditor.SetItemParameterNames(GetCurrentItem().ParameterNames);
                parametersEditor.SetParameters(GetCurrentCommand().Parameters.Clone());

                commandView = CommandView.Create(GetCurrentCommand());
                commandView.Margin = new Thickness(10);
                detailsTab.Content = commandView;
                commandView.LoadCommand();

                CheckUsability();
                SetControls();
            }
        }

        /// <summary>
        /// Picks the action that matches a target item's result type: dataset, file, URL and
        /// Tableau asset results each map to their own action, and any other type opens in the
        /// default application.
        /// </summary>
        private CatalogItemCommandActionType GetDefaultAction(CatalogItem item)
        {
            unchecked
            {
                if (CatalogResultBase.IsDataset(item.ResultType))
                {
                    return CatalogItemCommandActionType.Dataset;
                }
                else if (CatalogResultBase.IsFile(item.ResultType))
                {
                    return CatalogItemCommandActionType.SameWindow;
                }
                else if (CatalogResultBase.IsUrl(item.ResultType))
                {
                    return CatalogItemCommandActionType.NewWindow;
                }
                else if (CatalogResultBase.IsTableauAsset(item.ResultType))
                {
                    return CatalogItemCommandActionType.TableauAssetResult;
                }
                else
                {
                    return CatalogItemCommandActionType.DefaultApplication;
                }
            }
        }

        private void ShowAction(CatalogItemCommandActionType? action)
        {
            unchecked
            {
                // A null action clears both the text and the image.
                if (action.HasValue)
                {
                    actionDisplay.Text = action.Value.GetEnumDescription();
                    actionDisplay.Image = action.Value.ToImage();
                }
                else
                {
                    actionDisplay.Text = string.Empty;
                    actionDisplay.Image = null;
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure; the parameters editor and the
        /// command view receive callbacks so they can bring their tab to the front before reporting
        /// a problem.
        /// </summary>
        private bool ValidateInput()
        {
            if (!unchecked(nameTextBox.ValidateRequired(Resources.CatalogItemCommandEditView_ValidateInput_Command_name_is_required, false)))
            {
                return false;
            }

            if (!unchecked(targetSelector.ValidateTarget()))
            {
                return false;
            }

            // An action is required only for module targets, because other targets take their
            // action from the selected item.
            if (unchecked(GetTarget().TargetType == CatalogItemCommandTargetType.Module && !actionComboBox.ValidateSelection(Resources.CatalogItemCommandEditView_ValidateInput_Command_action_is_required)))
            {
                return false;
            }

            if (!unchecked(parametersEditor.Validate(SelectParametersTab)))
            {
                return false;
            }

            if (!unchecked(commandView.Validate(SelectDetailsTab)))
            {
                return false;
            }

            unchecked
            {
                // Row and column commands must pass the current item somewhere, so at least one
                // parameter must use the current-item value type.
                if (GetCurrentCommand() is CatalogItemRowCommand || GetCurrentCommand() is CatalogItemColumnCommand)
                {
                    if (!parametersEditor.GetParameters().Any(d => d.Value.Type == CommandParameterValueType.CurrentItem))
                    {
                        SelectParametersTab();
                        DialogHelper.ShowWarning(Resources.CatalogItemCommandEditView_ValidateInput_Row_or_column_commands_must_have_at_least_one_parameter_with_value_of_current_item, this);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Called only after ValidateInput succeeds; it overwrites the command's fields with the
        /// edited values, so a cancelled dialog leaves the command unchanged.
        /// </summary>
        private void ApplyInput()
        {
            GetCurrentCommand().Name = GetCommandName();
            GetCurrentCommand().Target = GetTarget();
            GetCurrentCommand().Action = GetAction();
            GetCurrentCommand().Parameters = parametersEditor.GetParameters();

            commandView.ApplyChanges();
        }

        /// <summary>
        /// Recomputes visibility from the error footer and target type: when a load error is shown,
        /// the action row is hidden and collapsed to zero height (otherwise 34); the read-only
        /// action display appears for Tableau server targets and the combo box for module targets.
        /// </summary>
        private void SetControls()
        {
            unchecked
            {
                usabilityMessage.HasContent().SetVisibility(usabilityMessage);
                errorFooter.HasContent().SetVisibility(errorFooter);

                (!errorFooter.HasContent()).SetVisibility(actionLabel);
                (!errorFooter.HasContent() && GetTarget().TargetType == CatalogItemCommandTargetType.TableauServer).SetVisibility(actionDisplay);
                (!errorFooter.HasContent() && GetTarget().TargetType == CatalogItemCommandTargetType.Module).SetVisibility(actionComboBox);

                actionRow.Height = errorFooter.HasContent() ? new GridLength(0) : new GridLength(34);
                parametersEditor.SetHint(GetTarget().TargetType == CatalogItemCommandTargetType.TableauServer ? Resources.CatalogItemCommandEditView_SetControls_Parameters_specified_on_the_target_tab_are_passed_to_the_module_when_the_command_is_run__Parameters_on_this_tab_are_available_to_override : Resources.CatalogItemCommandEditView_SetControls_Parameters_specified_on_the_target_tab_are_available_to_override);
                // The null check is needed because LoadTargetParametersAsync calls this from its
                // finally block during the first load, before LoadViewContent has created
                // commandView.
                commandView?.UpdateTarget(GetTarget().TargetType == CatalogItemCommandTargetType.TableauServer ? actionType : GetAction(), targetSelector.GetSelectedItem(), GetTarget().TargetType == CatalogItemCommandTargetType.Module);
            }
        }

        private void SelectParametersTab()
        {
            unchecked
            {
                tabControl.SelectedItem = parametersTab;
            }
        }

        private void SelectDetailsTab()
        {
            unchecked
            {
                tabControl.SelectedItem = detailsTab;
            }
        }

        /// <summary>
        /// Reloads the target's parameter names whenever the target changes, then refreshes the
        /// action display, the usability message and the visibility of the controls.
        /// </summary>
        private async void OnTargetChanged(object sender, EventArgs e)
        {
            unchecked
            {
                await LoadParametersAsync();

                // A newly chosen module target with no action selected defaults to index 0, which
                // is SameWindow.
                if (GetTarget().TargetType == CatalogItemCommandTargetType.Module && actionComboBox.SelectedIndex == -1)
                {
                    actionComboBox.SelectedIndex = 0;
                }

                ShowAction(GetAction());
                CheckUsability();
                SetControls();
            }
        }

        private void OnTargetItemChanged(object sender, ObjectEventArgs<CatalogItem> e)
        {
            unchecked
            {
                // A newly chosen target item resets the action to the one that fits its result
                // type.
                SetAction(GetDefaultAction(e.Object));
                SetControls();
            }
        }

        private void OnActionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetControls();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            unchecked
            {
                if (!ValidateInput())
                {
                    return;
                }

                ApplyInput();

                // Setting DialogResult closes the modal window and makes ShowDialog return true.
                DialogResult = true;
            }
        }

        #endregion


        #region Are Morph specific attributes


        private string GetCommandName()
        {
            // Leading and trailing spaces are not kept in the stored name.
            return nameTextBox.Text.Trim();
        }

        private void SetCommandName(string value)
        {
            nameTextBox.Text = value;
        }

        private CatalogItemCommandTargetDefinition GetTarget()
        {
            return targetSelector.GetTarget();
        }

        private void SetTarget(CatalogItemCommandTargetDefinition value)
        {
            targetSelector.SetTarget(value);
        }

        /// <summary>
        /// Non-module targets read the stored actionType, while module targets read the combo box's
        /// tag.
        /// </summary>
        private CatalogItemCommandActionType GetAction()
        {
            unchecked
            {
                if (GetTarget().TargetType != CatalogItemCommandTargetType.Module)
                {
                    return actionType;
                }

                return (CatalogItemCommandActionType)actionComboBox.SelectedTag;
            }
        }

        /// <summary>
        /// Mirrors GetAction: the value goes to the combo box for module targets, or to the field
        /// and read-only display otherwise.
        /// </summary>
        private void SetAction(CatalogItemCommandActionType value)
        {
            unchecked
            {
                if (GetTarget().TargetType == CatalogItemCommandTargetType.Module)
                {
                    actionComboBox.SelectedTag = value;
                }
                else
                {
                    actionType = value;
                    ShowAction(actionType);
                }
            }
        }

        /// <summary>
        /// Gives the parameters editor the names of the target's own parameters: fetched from the
        /// server for Tableau server targets, or taken from the matching module's info for module
        /// targets. Other target types only refresh the editor.
        /// </summary>
        private async Task LoadParametersAsync()
        {
            unchecked
            {
                if (GetTarget().TargetType == CatalogItemCommandTargetType.TableauServer)
                {
                    if (GetTarget().ItemId != null)
                    {
                        var parameters = await LoadTargetParametersAsync(GetTarget().ItemId.Value);

                        // Item2 is true when the load was cancelled or failed, so the names
                        // already in the editor are left unchanged.
                        if (!parameters.Item2)
                        {
                            parametersEditor.SetTargetParameterNames(parameters.Item1.Select(d => d.Name));
                        }
                    }
                    else
                    {
                        parametersEditor.SetTargetParameterNames(null);
                    }
                }
                else if (GetTarget().TargetType == CatalogItemCommandTargetType.Module)
                {
                    // SingleOrDefault expects at most one module with the selected name; more than
                    // one match throws.
                    var module = GetCurrentItem().ModuleInfo.SingleOrDefault(IsSelectedModule);

                    if (module != null)
                    {
                        parametersEditor.SetTargetParameterNames(module.Parameters.Select(d => d.Name));
                    }
                    else
                    {
                        parametersEditor.SetTargetParameterNames(null);
                    }
                }

                parametersEditor.RefreshParameters();
            }
        }

        private bool IsSelectedModule(CatalogItemModuleInfo d)
        {
            return d.ModuleName == GetTarget().ModuleName;
        }

        /// <summary>
        /// Returns the target item's parameters with false, or null parameters with true when the
        /// load is cancelled or fails; failures are shown in the error footer rather than thrown.
        /// </summary>
        private async Task<Tuple<ParameterBase[], bool>> LoadTargetParametersAsync(Guid itemId)
        {
            unchecked
            {
                // Cancels any earlier load so that only the latest target's parameters are
                // applied.
                CancelParameterLoading();

                errorFooter.ShowError(null);

                CancellationTokenSource tokenSource = null;

                try
                {
                    ShowLoadingOverlay();

                    Mouse.OverrideCursor = Cursors.Wait;

                    // Kept both locally and in the field: the field lets other code cancel this
                    // load, and the local copy is what this call later disposes.
                    tokenSource = cancellationTokenSource = new CancellationTokenSource();

                    var pooledSession = await ServerSessionHub.GetSessionPool().GetOrOpenSessionAsync(ServerLinkManager.GetActiveConnection(), tokenSource.Token);
                    var morphItem = await pooledSession.ApiClient.CatalogGetEntity(pooledSession.Session, itemId, true, false, false, false, tokenSource.Token);

                    if (morphItem.IsOk)
                    {
                        if (morphItem.ResultValue is CatalogItem catalogItem)
                        {
                            if (catalogItem.Result is TableauAssetResult tableauAssetResult)
                            {
                                // The selected target item is a tableau asset result.
                                // Use the parameters not from the item (available via the item.ParameterNames) but use the parameters provided by the TAR
                                // found at the current filter state.
                                var parameters = tableauAssetResult.FiltersAsParameters();

                                // For a Tableau asset result, its current filters become the
                                // parameter list and the second request is skipped.
                                return Tuple.Create(parameters, false);
                            }
                        }
                    }

                    // Errors are thrown here so that the general catch shows them in the error
                    // footer.
                    if (morphItem.IsError)
                    {
                        throw morphItem.ErrorValue;
                    }

                    var result = await pooledSession.ApiClient.CatalogGetEntityParametersAsync(pooledSession.Session, itemId, tokenSource.Token);

                    if (result.IsOk)
                    {
                        return Tuple.Create(result.ResultValue, false);
                    }

                    if (result.IsError)
                    {
                        throw result.ErrorValue;
                    }

                    return null;
                }
                catch (OperationCanceledException)
                {
                    Mouse.OverrideCursor = null;
                    return Tuple.Create<ParameterBase[], bool>(null, true);
                }
                catch (Exception ex)
                {
                    errorFooter.ShowError(ex);
                    return Tuple.Create<ParameterBase[], bool>(null, true);
                }
                finally
                {
                    // The cursor, overlay and control visibility are reset whether the load
                    // succeeded, failed or was cancelled.
                    Mouse.OverrideCursor = null;
                    HideBusyIndicator();
                    SetControls();

                    // The field is cleared only if no newer load has replaced it, so a running
                    // newer load can still be cancelled.
                    if (cancellationTokenSource == tokenSource)
                    {
                        cancellationTokenSource = null;
                    }

                    tokenSource?.Dispose();
                }
            }
        }

        #endregion


        #region Command cancellation

        private void CancelPendingOperations()
        {
            CancelParameterLoading();

            targetSelector.CancelLoading();
        }

        /// <summary>
        /// Hides the overlay at once instead of waiting for the cancelled load's finally block.
        /// </summary>
        private void CancelParameterLoading()
        {
            unchecked
            {
                HideBusyIndicator();
                cancellationTokenSource?.Cancel();
            }
        }
        
        /// <summary>
        /// Used by LoadTargetParametersAsync; HideBusyIndicator in that method's finally block
        /// removes it again.
        /// </summary>
        public void ShowLoadingOverlay()
        {
            busyOverlay.Show(string.Empty, 50, parametersEditor);
        }
        
        public void ShowBusyIndicator()
        {
            busyOverlay.SetBusyState(true);
        }

        public void HideBusyIndicator()
        {
            busyOverlay.Hide();
        }

        #endregion


        #region Window presentation states - position, size

        private void RestoreWindowPlacement()
        {
            // Placement is read from and saved to the same command-edit window settings, so the
            // dialog reopens where it was last closed.
            ConfigurationUtil.ReadWindowLocationAndSize(this, CatalogConfiguration.GetCommandEditWindowSettings());
        }

        private void SaveWindowPlacement()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, CatalogConfiguration.GetCommandEditWindowSettings());
        }

        #endregion


        #region Launch edit view

        /// <summary>
        /// Edits the given command in place and returns true only when the user confirms with valid
        /// input. The item, command and flag must be set before ShowDialog, because the Loaded
        /// handler reads them.
        /// </summary>
        public static bool ShowEditDialog(CatalogItem item, CatalogItemCommandBase command, bool newCommand, Window owner)
        {
            unchecked
            {
                var view = new CatalogItemCommandDialog();

                view.SetCurrentItem(item);
                view.SetCurrentCommand(command);
                view.SetIsNewCommand(newCommand);
                view.Owner = owner;

                return view.ShowDialog() == true;
            }
        }

        #endregion
    }
}
