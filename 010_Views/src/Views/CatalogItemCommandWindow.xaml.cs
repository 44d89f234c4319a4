/*
 * Runs a modal WPF dialog that edits a catalog item command's name, target, action and parameters,
 * and writes them back to the command only when OK passes validation. ShowEditDialog stores the
 * catalog item, command and mode flag before showing the window, because Window_Loaded reads them
 * in LoadState. For a direct target, the parameter names come from the server through a
 * cancellable fetch behind a busy overlay. For a special target, they come from the catalog item's
 * module info. Target changes reload the parameters and then refresh which controls and prompts
 * are visible. The window's size and location are restored on initialization and saved on closing.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.Wpf.Common.Utils;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Window that either edits or adds a CatalogItemCommand.
    /// </summary>
    internal sealed partial class CatalogCommandDialog : DialogWindowBase
    {
        #region Private Fields

        /// <summary>
        /// Set once by ShowEditDialog before the window is shown; LoadState, GetFields and
        /// ApplyParametersAsync read it.
        /// </summary>
        private CatalogItem _catalogItem;
        /// <summary>
        /// The command being edited; it is changed only by UpdateCatalogItemCommand after
        /// validation succeeds.
        /// </summary>
        private CatalogItemCommandBase _catalogItemCommand;
        /// <summary>
        /// Holds the flag passed as isEditMode; when true, UpdateTitle uses the Edit token,
        /// otherwise the Add token.
        /// </summary>
        private bool _isEditMode;
        /// <summary>
        /// Built in LoadState from the command, so it stays null until loading finishes; validation
        /// fails while it is null.
        /// </summary>
        private CatalogCommandControl _commandControl;
        /// <summary>
        /// Action for non-special targets; for a special target, the selected module combo tag
        /// holds the action instead.
        /// </summary>
        private CatalogItemCommandActionType? _actionType;
        /// <summary>
        /// Belongs to the latest parameter fetch; each fetch replaces it after cancelling the
        /// previous one.
        /// </summary>
        private CancellationTokenSource _getParametersCancelTokenSource;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Instantiates the class.
        /// </summary>
        public CatalogCommandDialog()
        {
            // Must run before the combo is filled, since moduleCombo is created by the XAML.
            InitializeComponent();

            // The three items' tags are the action types that CommandMenuActionType reads for a
            // special target; StartDefaultProgram is index 0, which TargetEditor_TargetChanged
            // picks when nothing is selected.
            moduleCombo.AddItem(IconLibrary.GetImageByName(ResourceStrings.ResolveString(548657087)), LocalizedEnumUtil.GetEnumDescription(CatalogItemCommandActionType.StartDefaultProgram), CatalogItemCommandActionType.StartDefaultProgram);
            moduleCombo.AddItem(IconLibrary.GetImageByName(ResourceStrings.ResolveString(548657076)), LocalizedEnumUtil.GetEnumDescription(CatalogItemCommandActionType.StartWebBrowser), CatalogItemCommandActionType.StartWebBrowser);
            moduleCombo.AddItem(IconLibrary.GetImageByName(ResourceStrings.ResolveString(548657065)), LocalizedEnumUtil.GetEnumDescription(CatalogItemCommandActionType.StartExecutable), CatalogItemCommandActionType.StartExecutable);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// The <see cref="CatalogItem"/> that the command is being configured for.
        /// </summary>
        public CatalogItem GetCatalogItem()
        {
            return _catalogItem;
        }

        /// <summary>
        /// The <see cref="CatalogItemCommandBase"/> being edited / added.
        /// </summary>
        public CatalogItemCommandBase GetCommand()
        {
            return _catalogItemCommand;
        }

        /// <summary>
        /// The mode flag the window was opened with.
        /// </summary>
        public bool GetIsNewCommand()
        {
            return _isEditMode;
        }

        /// <summary>
        /// The fields of the catalog item. These are used by the command parameter control for populating its parameter
        /// value column so it can show a list of fields.
        /// </summary>
        public FieldCollection GetFields()
        {
            // Null when no catalog item has been set, and SetOptions then receives null.
            return GetCatalogItem()?.Fields;
        }

        /// <summary>
        /// Shows the busy overlay over the parameters after a short delay.
        /// </summary>
        public void ShowBusyOverlay()
        {
            // Passes a delay of 50 so quick fetches finish before the overlay appears, and it
            // covers only the parameters control.
            busyOverlay.ShowAfterDelay(string.Empty, 50, new UIElement[] { _ctlCommandParameters }, null);
        }

        /// <summary>
        /// Hides the busy overlay.
        /// </summary>
        public void HideBusyOverlay()
        {
            busyOverlay.Hide(true);
        }

        /// <summary>
        /// Cancels a pending display of the busy overlay.
        /// </summary>
        public void ResetBusyOverlay()
        {
            // Stops an overlay that was scheduled by ShowBusyOverlay but not yet displayed.
            busyOverlay.CancelPending();
        }

        /// <summary>
        /// Show catalog item command window.
        /// </summary>
        public static bool ShowEditDialog(CatalogItem catalogItem, CatalogItemCommandBase command, bool isEditMode, Window owner)
        {
            // All three values must be set before ShowDialog, because Window_Loaded calls
            // UpdateTitle and LoadState, which read them.
            var wnd = new CatalogCommandDialog();

            wnd.SetCatalogItem(catalogItem);

            wnd.SetCommand(command);

            wnd.SetIsNewCommand(isEditMode);

            wnd.Owner = owner;

            // A null DialogResult (closed without OK) counts as false; only OkButton_Click sets it
            // to true.
            return wnd.ShowDialog().GetValueOrDefault();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Initializes the window.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Manual sizing keeps content sizing from overriding the width and height that
            // ReadConfiguration restores just after.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;

            ReadConfiguration();
        }

        /// <summary>
        /// Raised when the window is closing.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancels in-flight parameter and target loads so their continuations do not update a
            // closing window.
            CancelAsyncOperations();

            SaveConfiguration();

            base.OnClosing(e);
        }

        #endregion Protected Methods

        #region Private Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on load rather than in the constructor, because the command is only known once
            // ShowEditDialog has set it.
            UpdateTitle();

            LoadState();
        }

        /// <summary>
        /// Reloads the parameters when the command target changes.
        /// </summary>
        private async void TargetEditor_TargetChanged(object sender, EventArgs e)
        {
            // Clears any earlier load error before the new target's parameters are fetched.
            _ucPrompt.ShowErrorMessageBox(null, null, string.Empty);

            lblCommandTargetPrompt.Text = string.Empty;

            await ApplyParametersAsync();

            // A special target needs a module selection, so the first entry is picked when the
            // combo is empty.
            if (CommandTarget.TargetType == CatalogItemCommandTargetType.Special && moduleCombo.SelectedIndex == -1)
            {
                moduleCombo.SelectedIndex = 0;
            }

            UpdateActionUiControls(CommandMenuActionType);

            UpdateCommandTargetPrompt();

            UpdateUiControlVisibilities();
        }

        /// <summary>
        /// Picks the default action for the selected catalog item.
        /// </summary>
        private void TargetEditor_ItemSelected(object sender, ObjectEventArgs<CatalogItem> e)
        {
            // For example, a Report item gives OpenReport; a null item gives null, which fails
            // validation for a direct target until an action is set.
            CommandMenuActionType = GetDefaultActionType(e.Object);

            UpdateUiControlVisibilities();
        }

        /// <summary>
        /// Updates the UI controls.
        /// </summary>
        private void ModuleCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateUiControlVisibilities();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateWindowState())
            {
                return;
            }

            UpdateCatalogItemCommand();

            DialogResult = true;
        }

        #endregion Private Event Handlers

        #region Private Properties

        /// <summary>
        /// The name of the command.
        /// </summary>
        private string CommandName
        {
            // Trimmed, so a name of only spaces reads as empty.
            get { return _tbName.Text.Trim(); }
            set { _tbName.Text = value; }
        }

        /// <summary>
        /// The command target.
        /// </summary>
        private CatalogItemCommandTargetDefinition CommandTarget
        {
            // Each read asks targetEditor for a fresh definition; it is never cached.
            get { return targetEditor.GetDefinition(); }
            set { targetEditor.SetDefinition(value); }
        }

        /// <summary>
        /// Menu action.
        /// </summary>
        private CatalogItemCommandActionType? CommandMenuActionType
        {
            get
            {
                // For a special target the action is the tag of the selected combo item; for any
                // other target it is the stored _actionType.
                if (CommandTarget.TargetType == CatalogItemCommandTargetType.Special)
                {
                    return (CatalogItemCommandActionType)moduleCombo.SelectedTag;
                }
                else
                {
                    return _actionType;
                }
            }
            set
            {
                // The setter follows the same split; only the non-special branch refreshes the
                // action display itself.
                if (CommandTarget.TargetType == CatalogItemCommandTargetType.Special)
                {
                    moduleCombo.SelectedTag = value;
                }
                else
                {
                    _actionType = value;

                    UpdateActionUiControls(_actionType);
                }
            }
        }

        #endregion Private Properties

        #region Private Methods

        private void SetCatalogItem(CatalogItem catalogItem)
        {
            _catalogItem = catalogItem;
        }

        private void SetCommand(CatalogItemCommandBase command)
        {
            _catalogItemCommand = command;
        }

        private void SetIsNewCommand(bool isEditMode)
        {
            _isEditMode = isEditMode;
        }

        /// <summary>
        /// Updates the window title.
        /// </summary>
        private void UpdateTitle()
        {
            // The Edit token is chosen when the mode flag is true, and the Add token when it is
            // false.
            string mode = (GetIsNewCommand() ? Tokens.Edit : Tokens.Add);

            // Combines the mode token with resolved resource strings and the command's TypeName.
            Title = mode + ResourceStrings.ResolveString(548604189) + GetCommand().TypeName + ResourceStrings.ResolveString(548657002);
        }

        /// <summary>
        /// Shows a prompt when no special target names are available.
        /// </summary>
        private void UpdateCommandTargetPrompt()
        {
            // A special target with no module names to choose from gets a prompt; every other case
            // clears it.
            if (CollectionUtil.IsListNullOrEmpty(targetEditor.GetModuleNames()) &&
                CommandTarget.TargetType == CatalogItemCommandTargetType.Special)
            {
                lblCommandTargetPrompt.Text = Prompts.NoSpecialTargetNamesHavebeenConfigured;

                return;
            }

            lblCommandTargetPrompt.Text = string.Empty;
        }

        /// <summary>
        /// Loads the command into the window.
        /// </summary>
        private async void LoadState()
        {
            // Default modules are excluded, so only non-default module names can be chosen as
            // special targets.
            targetEditor.SetModuleNames(GetCatalogItem().ModuleInfo.Where(x => !x.IsDefault).Select(x => x.ModuleName).ToList());

            CommandName = GetCommand().Name;
            // Target and parameters reach the editors through Clone(); the command's own
            // properties are reassigned only in UpdateCatalogItemCommand on OK.
            CommandTarget = GetCommand().Target.Clone();
            // Set after CommandTarget, because the setter chooses between the combo and
            // _actionType based on the target type.
            CommandMenuActionType = GetCommand().Action;

            // Awaited first so the target's parameter names are loaded before the parameters
            // control gets its settings and values.
            await ApplyParametersAsync();

            // Adding parameters is allowed for every command type except general commands.
            _ctlCommandParameters.SetAddAllowed(!(GetCommand() is CatalogItemGeneralCommand));

            CatalogResultType resultType = GetCatalogItem().ResultType;

            // Compares enum values: removal is allowed only for result types whose value is at or
            // below Workflow.
            _ctlCommandParameters.SetRemoveAllowed(resultType <= CatalogResultType.Workflow);
            _ctlCommandParameters.SetOptions(GetFields()?.FieldNames);
            _ctlCommandParameters.SetValues(GetCatalogItem().ParameterNames);
            _ctlCommandParameters.SetParameters(GetCommand().Parameters.Clone());

            // The action tab's editor depends on the command's type; ReadCommand fills it from the
            // command, and WriteCommand writes it back on OK.
            _commandControl = CatalogCommandControl.Create(GetCommand());
            _commandControl.Margin = new Thickness(10);

            actionTab.Content = _commandControl;

            _commandControl.ReadCommand();

            UpdateCommandTargetPrompt();

            UpdateUiControlVisibilities();
        }

        /// <summary>
        /// Gets the default action for a catalog item based upon its result type.
        /// </summary>
        private static CatalogItemCommandActionType? GetDefaultActionType(CatalogItem catalogItem)
        {
            // The checks run in order and the first match wins; anything unmatched falls through
            // to StartExecutable.
            if (catalogItem == null)
            {
                return null;
            }

            if (catalogItem.ResultType == CatalogResultType.Workflow)
            {
                return CatalogItemCommandActionType.RunWorkflow;
            }

            if (catalogItem.ResultType == CatalogResultType.Report)
            {
                return CatalogItemCommandActionType.OpenReport;
            }

            if (CatalogResultBase.IsDataset(catalogItem.ResultType))
            {
                return CatalogItemCommandActionType.RetrieveDataset;
            }

            if (CatalogResultBase.IsFile(catalogItem.ResultType))
            {
                return CatalogItemCommandActionType.StartDefaultProgram;
            }

            if (CatalogResultBase.IsUrl(catalogItem.ResultType))
            {
                return CatalogItemCommandActionType.StartWebBrowser;
            }

            if (CatalogResultBase.IsTableauAsset(catalogItem.ResultType))
            {
                return CatalogItemCommandActionType.OpenTableauView;
            }

            if (CatalogResultBase.IsPowerBiAsset(catalogItem.ResultType))
            {
                return CatalogItemCommandActionType.OpenPowerBiView;
            }

            return CatalogItemCommandActionType.StartExecutable;
        }

        /// <summary>
        /// Shows the selected action of a direct target.
        /// </summary>
        private void UpdateActionUiControls(CatalogItemCommandActionType? actionType)
        {
            // A null action clears both the text and the image.
            if (actionType.HasValue)
            {
                actionTypeDisplay.Text = LocalizedEnumUtil.GetEnumDescription(actionType.Value);
                actionTypeDisplay.Image = IconLibrary.GetActionImage(actionType.Value);

                return;
            }

            actionTypeDisplay.Text = string.Empty;
            actionTypeDisplay.Image = null;
        }

        private bool ValidateWindowState()
        {
            // Checks run in order and stop at the first failure: name, target, module or action,
            // parameters, action tab, and finally the literal-value rule.
            if (!_tbName.ValidateInput(ResourceStrings.ResolveString(548656839), false, null, false))
            {
                return false;
            }

            if (!targetEditor.Validate())
            {
                return false;
            }

            if (CommandTarget.TargetType == CatalogItemCommandTargetType.Special)
            {
                if (!moduleCombo.ValidateSelection(ResourceStrings.ResolveString(548656884), null))
                {
                    return false;
                }
            }
            else if (CommandTarget.TargetType == CatalogItemCommandTargetType.Direct)
            {
                // A direct target has no combo, so a missing action is reported here with an error
                // dialog.
                if (CommandMenuActionType == null)
                {
                    MessageDialogs.ShowError(ResourceStrings.ResolveString(548656870), this);

                    return false;
                }
            }

            // On a parameter failure, GotoTargetTab is passed so the control can switch to the tab
            // that shows the problem.
            if (!_ctlCommandParameters.Validate(GotoTargetTab))
            {
                return false;
            }

            // A null command control means LoadState has not finished, and this is treated as
            // invalid.
            if (_commandControl == null || !_commandControl.ShouldRunAction(GotoActionTab))
            {
                return false;
            }

            // Row and column commands need at least one parameter whose value is a literal.
            if (GetCommand() is CatalogItemRowCommand || GetCommand() is CatalogItemColumnCommand)
            {
                if (!_ctlCommandParameters.GetParameters().Any(x => x.Value.Type == CommandParameterValueType.Literal))
                {
                    GotoTargetTab();

                    MessageDialogs.ShowError(ResourceStrings.ResolveString(548656812), this);

                    return false;
                }
            }

            return true;
        }

        private void UpdateCatalogItemCommand()
        {
            _catalogItemCommand.Name = CommandName;
            _catalogItemCommand.Target = CommandTarget;
            // Safe to read .Value only after ValidateWindowState: a direct target was checked for
            // null, and a special target reads the validated combo selection.
            _catalogItemCommand.Action = CommandMenuActionType.Value;
            _catalogItemCommand.Parameters = _ctlCommandParameters.GetParameters();

            _commandControl.WriteCommand();
        }

        /// <summary>
        /// Updates the UI control visibilities.
        /// </summary>
        private void UpdateUiControlVisibilities()
        {
            // Each prompt is shown only when it has text, and the action display and module combo
            // are hidden while their target's prompt is showing.
            WpfUtil.SetVisibility(lblCommandTargetPrompt.HasText(), lblCommandTargetPrompt);

            WpfUtil.SetVisibility(_ucPrompt.HasText(), _ucPrompt);

            WpfUtil.SetVisibility(CommandTarget.TargetType == CatalogItemCommandTargetType.Direct && !_ucPrompt.HasText(), actionTypeDisplay);

            WpfUtil.SetVisibility(CommandTarget.TargetType == CatalogItemCommandTargetType.Special && !lblCommandTargetPrompt.HasText(), moduleCombo);

            WpfUtil.SetVisibility(!_ucPrompt.HasText() && !lblCommandTargetPrompt.HasText(), targetHint);

            // When neither prompt has text, the row gets height 34 so the target hint is visible;
            // otherwise it collapses to 0.
            if (!_ucPrompt.HasText() && !lblCommandTargetPrompt.HasText())
            {
                messageRow.Height = new GridLength(34);
            }
            else
            {
                messageRow.Height = new GridLength(0);
            }

            _ctlCommandParameters.SetValueText(CommandTarget.TargetType == CatalogItemCommandTargetType.Direct ? Tokens.RunParameters : Tokens.Parameters);

            // For a direct target _actionType is passed, which is what CommandMenuActionType
            // returns for that target type anyway.
            _commandControl?.ApplyCommandState(CommandTarget.TargetType == CatalogItemCommandTargetType.Direct ? _actionType : CommandMenuActionType,
                                               targetEditor.GetResultType(),
                                               CommandTarget.TargetType == CatalogItemCommandTargetType.Special);
        }

        private void GotoTargetTab()
        {
            _tcTabs.SelectedItem = targetTab;
        }

        private void GotoActionTab()
        {
            _tcTabs.SelectedItem = actionTab;
        }

        /// <summary>
        /// Loads the parameter names of the command target into the parameters control.
        /// </summary>
        private async Task ApplyParametersAsync()
        {
            // For a direct target with no item chosen, the names are cleared; for a special
            // target, they come from the module whose name matches.
            if (CommandTarget.TargetType == CatalogItemCommandTargetType.Direct)
            {
                if (CommandTarget.ItemId.HasValue)
                {
                    Tuple<ParameterBase[], bool> tuple = await GetCommandTargetParameters(CommandTarget.ItemId.Value);

                    // When Item2 is true the fetch failed or was cancelled, and the current names
                    // are left unchanged.
                    if (!tuple.Item2)
                    {
                        _ctlCommandParameters.SetParameterNames(tuple.Item1.Select(x => x.Name));
                    }
                }
                else
                {
                    _ctlCommandParameters.SetParameterNames(null);
                }
            }
            else if (CommandTarget.TargetType == CatalogItemCommandTargetType.Special)
            {
                // SingleOrDefault throws when more than one module has the target's name; when
                // none matches, the names are cleared.
                CatalogItemModuleInfo moduleInfo = GetCatalogItem().ModuleInfo.SingleOrDefault(NameMatches);

                if (moduleInfo != null)
                {
                    _ctlCommandParameters.SetParameterNames(moduleInfo.Parameters.Select(x => x.Name));
                }
                else
                {
                    _ctlCommandParameters.SetParameterNames(null);
                }
            }

            // Runs for every target type, including ones neither branch handles.
            _ctlCommandParameters.Refresh();
        }

        /// <summary>
        /// Gets the command target parameters.
        /// </summary>
        private async Task<Tuple<ParameterBase[], bool>> GetCommandTargetParameters(Guid itemId)
        {
            // Cancels any earlier fetch, so only the latest target's result can arrive without a
            // cancellation.
            CancelParameterLoad();

            _ucPrompt.ShowErrorMessageBox(null, null, string.Empty);

            try
            {
                ShowBusyOverlay();

                Mouse.OverrideCursor = Cursors.Wait;

                // A new source per call; CancelParameterLoad cancels whichever one is current.
                _getParametersCancelTokenSource = new CancellationTokenSource();

                CancellationToken cancelToken = _getParametersCancelTokenSource.Token;

                IServerConnection serverConnection =
                    await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(),
                                                                                             _getParametersCancelTokenSource.Token);

                FSharpResult<CatalogItemBase, Exception> result = await serverConnection.ApiClient.CatalogGetEntity(
                    serverConnection.ApiSession,
                    ServerLinkManager.GetSelectedServerLink().SelectedSpaceName,
                    itemId,
                    true,
                    false,
                    false,
                    false,
                    cancelToken);

                // A cancellation that arrives after the entity response still ends in the
                // OperationCanceledException handler.
                cancelToken.ThrowIfCancellationRequested();

                if (result.IsOk)
                {
                    if (result.ResultValue is CatalogItem catalogItem)
                    {
                        // Tableau and Power BI assets return their filters as parameters, so the
                        // second server call is skipped for them.
                        if (catalogItem.Result is TableauAssetResult tableauAssetResult)
                        {
                            return new Tuple<ParameterBase[], bool>(tableauAssetResult.FiltersAsParameters(), false);
                        }
                        else if (catalogItem.Result is PowerBiAssetResult powerBIAssetResult)
                        {
                            return new Tuple<ParameterBase[], bool>(powerBIAssetResult.FiltersAsParameters(), false);
                        }
                    }
                }
                else if (result.IsError)
                {
                    // Rethrown so the general handler below shows it in _ucPrompt.
                    throw result.ErrorValue;
                }

                // Call the web api and get the parameters

                FSharpResult<ParameterBase[], Exception> paramResult = await serverConnection.ApiClient.CatalogGetEntityParametersAsync(
                    serverConnection.ApiSession,
                    ServerLinkManager.GetSelectedServerLink().SelectedSpaceName,
                    itemId,
                    cancelToken,
                    false);

                // Other catalog items reach this call, which asks the server for the item's
                // parameter list.
                if (paramResult.IsOk)
                {
                    return new Tuple<ParameterBase[], bool>(paramResult.ResultValue, false);
                }
                else if (paramResult.IsError)
                {
                    throw paramResult.ErrorValue;
                }

                return null;
            }
            catch (OperationCanceledException)
            {
                Mouse.OverrideCursor = null;

                // Cancellation returns a failed tuple without showing an error, unlike the general
                // handler below.
                return new Tuple<ParameterBase[], bool>(null, true);
            }
            catch (Exception ex)
            {
                // The error is shown in _ucPrompt, which UpdateUiControlVisibilities in the
                // finally block then makes visible.
                _ucPrompt.ShowErrorMessageBox(ex, null, string.Empty);

                return new Tuple<ParameterBase[], bool>(null, true);
            }
            finally
            {
                // Runs on every path, so the cursor, overlay and visibilities are restored even
                // after an error or cancellation.
                Mouse.OverrideCursor = null;

                HideBusyOverlay();

                UpdateUiControlVisibilities();
            }
        }

        private bool NameMatches(CatalogItemModuleInfo m)
        {
            // Uses C# string equality, which is ordinal and case-sensitive.
            return m.ModuleName == CommandTarget.ModuleName;
        }

        private void CancelAsyncOperations()
        {
            CancelParameterLoad();

            targetEditor.CancelLoad();
        }

        private void CancelParameterLoad()
        {
            // Stops a scheduled overlay as well as the request, so a cancelled fetch does not
            // leave an overlay appearing later.
            ResetBusyOverlay();

            _getParametersCancelTokenSource?.Cancel();
        }

        /// <summary>
        /// Save window configuration.
        /// </summary>
        private void SaveConfiguration()
        {
            // Called from OnClosing after pending loads are cancelled; ReadConfiguration restores
            // these settings on the next open.
            ConfigurationUtil.SaveWindowLocationAndSize(this, Morph.Global.Configuration.CatalogConfiguration.GetCommandDialogSettings());
        }

        /// <summary>
        /// Read window configuration.
        /// </summary>
        private void ReadConfiguration()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Morph.Global.Configuration.CatalogConfiguration.GetCommandDialogSettings());
        }

        #endregion Private Methods
    }
}
