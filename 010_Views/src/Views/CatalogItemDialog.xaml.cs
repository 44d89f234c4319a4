/*
 * A modal WPF dialog that shows a catalog item, gathers values for the item's asset filters, and
 * asks the server to evaluate the asset, opening any URL it returns. Two static entry points build
 * the window, fill its private state through setters and call ShowDialog. WindowLoaded then picks
 * a starting flow from that state: evaluate at once, continue a command, or wait on the overview.
 * The flows move through four pages via SetPage, which recomputes every control's visibility from
 * the current page. Window layout and the details view's field text are read on initialization and
 * saved on closing.
 */
namespace Views
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Morph.CSContracts;
    using Morph.CSContracts.Catalog;
    using Morph.CSContracts.Catalog.Commands;
    using Morph.CSContracts.Catalog.Results;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.ExtendedMorphSdk.Model;
    using Morph.FSContracts;
    using Morph.Wpf.Common.Utils;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;

    #endregion

    /// <summary>
    /// Interaction logic for CatalogItemDialog.xaml
    /// </summary>
    internal sealed partial class CatalogItemDialog : DialogWindowBase
    {
        #region Fields

        private CatalogItem catalogItem;
        private bool isReadOnly;
        private CatalogItemCommandBase command;
        /// <summary>
        /// Name/value pairs from the caller; without a command they are matched to filters by name,
        /// and they are also passed to BuildParameters.
        /// </summary>
        private KeyValuePair<string, string>[] parameterValues;
        /// <summary>
        /// Set only by OpenItemAsync and passed, with Row, to BuildParameters.
        /// </summary>
        private IDataset dataset;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initialize CatalogItemDialog
        /// </summary>
        public CatalogItemDialog()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Public Properties

        public CatalogItem GetItem()
        {
            return this.catalogItem;
        }
        private void SetItem(CatalogItem value)
        {
            this.catalogItem = value;
        }
        public bool GetIsReadOnly()
        {
            return this.isReadOnly;
        }
        private void SetIsReadOnly(bool value)
        {
            this.isReadOnly = value;
        }

        /// <summary>
        /// Yields null when the item's result does not implement IHasAssetFilters; the exceptions
        /// from dereferencing it are caught by the handlers of the methods that use it.
        /// </summary>
        private IHasAssetFilters AssetFilters => this.GetItem().Result as IHasAssetFilters;

        public CatalogItemCommandBase GetCommand()
        {
            return this.command;
        }
        private void SetCommand(CatalogItemCommandBase value)
        {
            this.command = value;
        }
        public KeyValuePair<string, string>[] GetParameterValues()
        {
            return this.parameterValues;
        }
        private void SetParameterValues(KeyValuePair<string, string>[] value)
        {
            this.parameterValues = value;
        }
        public IDataset GetDataset()
        {
            return this.dataset;
        }
        private void SetDataset(IDataset value)
        {
            this.dataset = value;
        }


        /// <summary>
        /// Set only by OpenItemAsync; both stay null for dialogs opened through ShowCatalogItem.
        /// </summary>
        public int? Column { get; private set; }
        public int? Row { get; private set; }


        #endregion

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing keeps the width and height that ReadSettings restores, instead of
            // letting WPF size the window to its content.
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;

            this.ReadSettings();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape closes the dialog from any page; marking the event handled still lets the
            // base handler run afterwards.
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        #region Methods

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Settings are saved on every closing attempt, including ones a Closing handler later
            // cancels.
            this.SaveSettings();
            base.OnClosing(e);
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Content is filled first, and it also applies the visibilities for the default
            // Overview page before a flow changes it.
            this.SetWindowContent();

            // Read-only dialogs start evaluating at once; because Page is still Overview,
            // StartEvaluationFlow goes straight to parameter handling.
            if (this.GetIsReadOnly())
            {
                this.StartEvaluationFlow();
            }
            else if (this.GetCommand() != null)
            {
                // A command exists only when OpenItemAsync built the dialog.
                this.ContinueToReady();
            }
            else
            {
                this.SetPage(ViewState.Overview);
            }
        }
        private void SetWindowContent()
        {
            this.previewImage.Source = IconLibrary.FindImage(this.GetItem().IconName);

            this.titleText.Text = this.GetItem().Name;

            this.descriptionText.Text = this.GetItem().Description;

            this.detailsView.SetCatalogItem(this.GetItem());
            this.detailsView.RefreshDisplay();

            this.AdjustControlVisibilities();
        }

        /// <summary>
        /// Both the Execute button and the read-only start use this as the state step. On Overview
        /// it prepares parameters; on Parameters it runs only after the editors validate; on Ready
        /// or Error it does nothing.
        /// </summary>
        private async void StartEvaluationFlow()
        {
            if (this.Page == ViewState.Overview)
            {
                this.PerformCheckAndHandleParameters();
            }
            else if (this.Page == ViewState.Parameters && this.parameterEditor.ValidateEditors(null))
            {
                await this.Execute();
            }
        }

        /// <summary>
        /// Runs a command without the overview page. A command that always prompts leaves the user
        /// on the parameter page. Otherwise execution follows at once if the editors validate.
        /// </summary>
        private async void ContinueToReady()
        {
            if (this.GetCommand() == null)
            {
                return;
            }

            if (this.GetCommand().AlwaysPromptForParameters)
            {
                this.PerformCheckAndHandleParameters();
                return;
            }

            if (this.GetItem().HasParameters)
            {
                // This call finishes synchronously when the item has parameters, because it awaits
                // only in the no-parameter branch, so the editor is loaded before ValidateEditors
                // checks it.
                this.PerformCheckAndHandleParameters();
            }

            if (!this.parameterEditor.ValidateEditors(null))
            {
                return;
            }

            await this.Execute();
        }

        /// <summary>
        /// Turns the item's asset filters into editor parameters and shows the parameter page. An
        /// item with no parameters is executed directly. Any exception shows a message box, not the
        /// error page.
        /// </summary>
        private async void PerformCheckAndHandleParameters()
        {
            try
            {

                if (this.GetItem().HasParameters)
                {
                    var parameters = this.AssetFilters.FiltersAsParameters();

                    if (this.GetCommand() != null)
                    {
                        // A null result stops the flow. If an error text was given, the error page
                        // appears; otherwise the dialog stays on its current page.
                        if (global::CatalogItemDialog.BuildParameters(parameters, this.GetParameterValues(), this.GetCommand(), this.GetItem(), this.GetDataset(), this.Row,
                            out string errorMessage, out string warningMessage) == null)
                        {
                            if (!string.IsNullOrEmpty(errorMessage))
                                this.SetErrorMessage(errorMessage);

                            return;
                        }
                        else // Parameter is found
                        {
                            // A warning with a found parameter is shown in the editor only for
                            // commands that always prompt; otherwise the flow ends on the error
                            // page.
                            if (!string.IsNullOrEmpty(warningMessage)) // Let user confirm it
                            {
                                if (this.GetCommand().AlwaysPromptForParameters)
                                {
                                    this.parameterEditor.ShowMessage(warningMessage);
                                }
                                else
                                {
                                    this.SetErrorMessage(errorMessage);
                                    return;
                                }
                            }
                        }

                    }
                    else // No catalog item command
                    {
                        // Without a command, the supplied values are copied onto the matching
                        // filters by name. The first unknown name stops the flow and shows the
                        // error page.
                        if (!CollectionUtil.IsListNullOrEmpty(this.GetParameterValues()))
                        {
                            var arrayParameters = this.GetParameterValues();
                            for (var i = 0; i < arrayParameters.Length; i++)
                            {
                                KeyValuePair<string, string> element = arrayParameters[i];
                                // SingleOrDefault throws when two filters share a name; that
                                // exception reaches the catch below as a message box.
                                var param = parameters.SingleOrDefault(b => b.Name == element.Key);
                                if (param is not null)
                                {
                                    param.Value = element.Value;
                                }
                                else
                                {
                                    this.SetErrorMessage($"Parameter '{element.Key}' required for this URL does not exist");
                                    return;
                                }
                            }
                        }
                    }
                    // Execution now waits for the user to press Execute, which reaches
                    // StartEvaluationFlow on the Parameters page.
                    this.parameterEditor.Load(parameters, null, true);
                    this.SetPage(ViewState.Parameters);
                }
                else
                {
                    await this.Execute();
                }
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError($"Error anticipating parameters: {ex.Message}", this);
            }
        }

        /// <summary>
        /// Converts editor values to the request's filter map. Pairs are matched to filters by
        /// position, not by name. The i-th pair takes the i-th filter's MultipleValues and
        /// Separator. A null or empty input gives an empty map. Failures show the error page and
        /// return null.
        /// </summary>
        private Dictionary<string, string[]> GetParameters(KeyValuePair<string, string>[] immediateParameterString)
        {
            try
            {
                var parameters = new Dictionary<string, string[]>();

                if (!CollectionUtil.IsListNullOrEmpty(immediateParameterString))
                {
                    for (var i = 0; i < immediateParameterString.Length; i++)
                    {
                        // More pairs than filters makes ElementAt throw, which lands in the catch
                        // below.
                        var filter = this.AssetFilters.AssetFilters.ElementAt(i);

                        if (filter.MultipleValues)
                        {
                            // Empty entries are kept. With a separator of ";" the value "a;;b"
                            // maps to ["a", "", "b"], while a single-valued filter keeps "a;;b" as
                            // one element.
                            var values = immediateParameterString[i].Value.Split(filter.Separator, StringSplitOptions.None);
                            // A repeated key makes Add throw, which ends here with the error page
                            // and a null result.
                            parameters.Add(immediateParameterString[i].Key, values);
                        }
                        else
                            parameters.Add(immediateParameterString[i].Key, new string[] { immediateParameterString[i].Value });
                    }
                }

                return parameters;
            }
            catch (Exception e)
            {
                this.SetErrorMessage("Error determining parameter values: " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Opens or reuses a connection for the selected space, sends the asset id with the
        /// editor's values, and moves to Ready. Exceptions, including server error results, end on
        /// the error page.
        /// </summary>
        private async Task Execute()
        {
            try
            {
                // The busy cursor is restored when the scope is disposed, including on exceptions.
                using (BusyCursorScope.Begin())
                {
                    var session = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);

                    var filterValues = this.GetParameters(this.parameterEditor.GetParameterValues());

                    // Null means GetParameters has already shown the error page, so no request is
                    // sent.
                    if (filterValues is not null)
                    {
                        var result = await session.ApiClient.CatalogEvaluateAssetAsync(session.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, new CatalogEvaluateAssetRequest()
                        {
                            AssetId = this.GetItem().Id,
                            ParameterValues = filterValues
                        }, CancellationToken.None);

                        if (result.IsOk)
                        {
                            // A URL result is opened. An unknown result shows its reason and stays
                            // on the error page. Any other result type falls through to Ready.
                            switch (result.ResultValue)
                            {
                                case CatalogEvaluateAssetResponse.GoToUrl goToUrl:
                                    ProcessLauncher.OpenTarget(goToUrl.Url, this);
                                    break;
                                case CatalogEvaluateAssetResponse.Unknown unknown:
                                    this.SetErrorMessage($"Unknown response: {unknown.Reason}");
                                    return;
                            }
                        }
                        else if (result.IsError)
                        {
                            // Rethrowing the error value lets the catch below show it on the error
                            // page.
                            throw result.ErrorValue;
                        }

                        this.SetPage(ViewState.Ready);
                    }
                }
            }
            catch (Exception e)
            {
                this.SetErrorMessage(e);
            }

        }

        /// <summary>
        /// Error pages replace whatever page was shown; the Back button returns to Overview.
        /// </summary>
        private void SetErrorMessage(string message)
        {
            this.errorText.Text = message;

            this.SetPage(ViewState.Error);
        }

        private void SetErrorMessage(Exception e)
        {
            this.errorText.ShowError(e, null, string.Empty);


            this.SetPage(ViewState.Error);
        }

        private void OnExecute(object sender, RoutedEventArgs e)
        {
            this.StartEvaluationFlow();
        }
        private void OnBack(object sender, RoutedEventArgs e)
        {
            this.SetPage(ViewState.Overview);
        }
        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The dialog closes before the related item opens; the open call is not awaited.
        /// </summary>
        private void OnCatalogItemClick(object sender, ObjectEventArgs<CatalogRelatedItemInfo> e)
        {
            this.Close();
            MainTabsControl.OpenItemByIdAsync(e.Object.Id);
        }

        /// <summary>
        /// Starts at Overview, the enum's default value.
        /// </summary>
        private ViewState Page { get; set; }

        private void SetPage(ViewState targetPage)
        {
            this.Page = targetPage;

            this.AdjustControlVisibilities();
        }

        /// <summary>
        /// Visibility depends only on Page. Details show on Overview, and the content grid on
        /// Parameters and Ready. The progress panel shows on every page but Ready. Error text and
        /// the parameter panel each show only on their own page. The editor is disabled on Ready.
        /// </summary>
        private void AdjustControlVisibilities()
        {
            WpfUtil.SetVisibility(this.Page == ViewState.Overview, this.detailsView);

            WpfUtil.SetVisibility(HelperUtil.IsOneOf(this.Page, ViewState.Parameters, ViewState.Ready), this.contentGrid);

            WpfUtil.SetVisibility(!(this.Page == ViewState.Ready), this.progressPanel);

            WpfUtil.SetVisibility(this.Page == ViewState.Error, this.errorText);

            WpfUtil.SetVisibility(this.Page == ViewState.Parameters, this.parametersPanel);

            WpfUtil.EnableControls(!(this.Page == ViewState.Ready), this.parameterEditor);

            // The same button reads Proceed on Ready and Open on all other pages.
            this.closeButton.Content = this.Page == ViewState.Ready ? "Proceed" : "Open";
        }

        /// <summary>
        /// Reads from the same configuration object that SaveSettings writes, so layout and details
        /// field text persist between dialogs.
        /// </summary>
        private void ReadSettings()
        {
            var catalogConfiguration = Morph.Global.Configuration.CatalogConfiguration.GetCatalogUiStateConfiguration();
            ConfigurationUtil.ReadWindowLocationAndSize(this, catalogConfiguration.GetLayout());
            this.detailsView.SetFieldsText(catalogConfiguration.GetAttributeValue());
        }

        private void SaveSettings()
        {
            var catalogConfiguration = Morph.Global.Configuration.CatalogConfiguration.GetCatalogUiStateConfiguration();
            ConfigurationUtil.SaveWindowLocationAndSize(this, catalogConfiguration.GetLayout());
            catalogConfiguration.SetAttributeValue(this.detailsView.GetFieldsText());
        }
        #endregion

        /// <summary>
        /// Show the catalog item dialog
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isReadOnly"></param>
        /// <param name="immediateParameterValues"></param>
        /// <param name="owner"></param>
        public static void ShowCatalogItem(CatalogItem item, bool isReadOnly, KeyValuePair<string, string>[] immediateParameterValues, Window owner)
        {
            // No command or dataset is set, so WindowLoaded either evaluates at once (read-only)
            // or waits on the overview page.
            var window = new CatalogItemDialog();

            window.SetItem(item);
            window.SetIsReadOnly(isReadOnly);

            window.SetParameterValues(immediateParameterValues);
            window.Owner = owner;

            // Blocks until the dialog closes.
            window.ShowDialog();
        }

        /// <summary>
        /// Accepts only the commands that open the item dialog with a new Morph script or a script
        /// reference (the catalog item menu sends those two here) and that target an asset with an id.
        /// Every other case shows an error to the owner and opens nothing.
        /// </summary>
        public static async void OpenItemAsync(CatalogItem item, KeyValuePair<string, string>[] immediateParameterValues, CatalogItemCommandBase postPrompt, IDataset dependent, int? column, int? row, Window owner)
        {
            // The action is checked before anything is fetched, so rejected commands cost no
            // server call.
            if (!HelperUtil.IsOneOf(postPrompt.Action, CatalogItemCommandActionType.DatasetNewMorphScript, CatalogItemCommandActionType.DatasetNewScriptReferenceCommand))
            {
                MessageDialogs.ShowError("Expected catalog command to edit or create with view.", owner);
                return;
            }

            // A null refetch ends silently with no message; the refetched item is used only for
            // this check.
            var targetItem = await CatalogOperations.GetItemAsync(item.Id, true, true, true, true, Morph.Global.MainWindow);
            item = targetItem;

            if (item is null)
            {
                return;
            }

            CatalogItem target;
            // The dialog shows the command's target item, not the item passed in; only item
            // targets with an id are accepted.
            if (postPrompt.Target.TargetType == CatalogItemCommandTargetType.Item)
            {
                if (postPrompt.Target.ItemId.HasValue)
                {
                    var targetItemBase = CatalogOperations.GetItemAsync(postPrompt.Target.ItemId.Value, true, true, true, true, Morph.Global.MainWindow);
                    target = await targetItemBase;
                }
                else
                {
                    MessageDialogs.ShowError("Catalog command did not identify an asset.", owner);
                    return;
                }
            }
            else
            {
                MessageDialogs.ShowError("Expected catalog command to edit or create an asset.", owner);
                return;
            }

            // A target that cannot be fetched ends silently, like a null refetch.
            if (target is null)
                return;

            var window = new CatalogItemDialog();
            window.SetItem(target);
            window.SetCommand(postPrompt);
            window.SetParameterValues(immediateParameterValues);
            window.SetDataset(dependent);
            // Row reaches BuildParameters together with the dataset; Column is stored on the
            // window.
            window.Column = column;
            window.Row = row;
            window.Owner = owner;

            window.ShowDialog();
        }

        #region Nested type: ViewState

        private enum ViewState
        {
            Overview,
            Parameters,
            Ready,
            Error
        }

        #endregion
    }
}
