using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;

namespace Morph.Workflow.ActionCatalog;

/// <summary>
/// Shows the action catalog and the asset actions to select an action to add to the workflow.
/// </summary>
internal partial class AddActionControl
{
    #region --Public--

    public const string ShowHideDescriptionsCommandName = "ShowHideDescriptions";
    public const string HiddenActionsCommandName = "HiddenActions";
    public const string HelpCommandName = "Help";
    public const string HelpMeChooseCommandName = "HelpMeChoose";
    public const string MenuCommandName = "Menu";
    public const string BackCommandName = "Back";

    public ShortcutManager CommandManager = new();

    #endregion

    #region Construction

    public AddActionControl()
    {
        InitializeComponent();
        // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
        rsAddActionMode.SetEnumOptionsExcept<AddActionMode>(null);
        InitializeMenu();
    }
    /// <summary>
    /// SelectCategory switches to catalog mode, but on load SetAddActionMode replaces the mode with
    /// SelectedAddActionMode whenever a server link is configured.
    /// </summary>
    public AddActionControl(string categoryName = "", string tag = "") : this()
    {
        SelectCategory(categoryName, tag);
    }

    #endregion

    #region --Overridden--

    /// <summary>
    /// Escape inside a text box is left to the box. Anywhere else it is consumed and navigates
    /// back.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            if (Keyboard.FocusedElement is TextBox)
                return;

            e.Handled = true;
            GoBack();
        }
       base.OnKeyDown(e);
    }
    /// <summary>
    /// Runs on every load. Commands are set up here rather than in the constructor because the
    /// shortcut host is the containing window, which Window.GetWindow finds only once the control
    /// sits in a window.
    /// </summary>
    private void control_Loaded(object sender, RoutedEventArgs e)
    {
        ShowDescriptions = Global.Configuration.ActionCatalog.AreDescriptionsVisible;
        ctlAddStandardAction.SetSecondaryPanelEnabled(Global.Configuration.ActionCatalog.IsHelpMeChooseVisible);
        // initialize global commands
        InitializeCommands();
        // server link status and configuration changed handler
        SetAvailabilityOfControls();
        SetAddActionMode();
        SetInitialFocus();
        // Subscribed on load and removed on unload, so each load attaches the handlers once.
        ServerLinkManager.AddConnectionStateChanged(serverLinkManager_StatusChanged);
        ServerLinkManager.AddServerLinksChanged(serverLinkManager_ConfigurationChanged);
    }
    private void control_Unloaded(object sender, RoutedEventArgs e)
    {
        CommandManager.Clear3();
        // server link status and configuration changed handler
        ServerLinkManager.RemoveConnectionStateChanged(serverLinkManager_StatusChanged);
        ServerLinkManager.RemoveServerLinksChanged(serverLinkManager_ConfigurationChanged);
    }

    #endregion

    #region --Private--
    /// <summary>
    /// Initialize commands.
    /// </summary>
    private void InitializeCommands()
    {
        // Reset comes first because this runs on every load.
        CommandManager.Reset();
        CommandManager.Register(ShowHideDescriptionsCommandName, _mnuDescriptions, null);
        CommandManager.Register(HiddenActionsCommandName, _mnuHiddenActions, null);
        CommandManager.Register(HelpCommandName, _mnuHelp, null);
        CommandManager.Register(HelpMeChooseCommandName, _mnuHelpMeChoose, null);
        CommandManager.Register(MenuCommandName, btnMenu, null);
        CommandManager.Register(BackCommandName, btnBack, null);
        CommandManager.SetHostElement(Window.GetWindow(this));
        CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
        CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);

        UpdateCommands();
    }
    /// <summary>
    /// Updates the commands.
    /// </summary>
    public void UpdateCommands()
    {
        CommandManager.RequestAll();
    }

    /// <summary>
    /// HiddenActions and HelpMeChoose are available only in catalog mode; every other command
    /// always is.
    /// </summary>
    private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
    {
        // only in the action catalog mode the hidden actions and help me choose are available
        switch (e.GetMessage())
        {
            case HiddenActionsCommandName:
                e.SetIsHandled(AddActionMode == AddActionMode.ActionCatalog);
                break;
            case HelpMeChooseCommandName:
                e.SetIsHandled(AddActionMode == AddActionMode.ActionCatalog);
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
            case ShowHideDescriptionsCommandName:
                ShowHideDescriptions();
                break;
            case HiddenActionsCommandName:
                ShowHiddenActionsDialog(string.Empty);
                break;
            case HelpCommandName:
                Global.OpenActionsHelp();
                break;
            case HelpMeChooseCommandName:
                ShowHideHelpMeChoose();
                break;
            case MenuCommandName:
                ShowMenu();
                break;
            case BackCommandName:
                GoBack();
                break;
        }
    }
    private ContextMenu _cmnuSettings;
    private MenuItem _mnuDescriptions;
    private MenuItem _mnuHiddenActions;
    private MenuItem _mnuHelp;
    private MenuItem _mnuHelpMeChoose;

    private void InitializeMenu()
    {
        _cmnuSettings = (ContextMenu)FindResource("SettingsContextMenu");
        _mnuDescriptions = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, "Descriptions");
        _mnuHiddenActions = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, "HiddenActions");
        _mnuHelp = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, "Help");
        _mnuHelpMeChoose = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuSettings, "HelpMeChoose");
    }
    private void ShowMenu()
    {
        // Command states are renewed before opening because the mode may have changed since the
        // last update. The headers name the state the item will switch to.
        UpdateCommands();
        _mnuDescriptions.Header = ShowDescriptions ? LocalizeText("Hide help descriptions") : LocalizeText("Show help descriptions");
        _mnuHelpMeChoose.Header = ctlAddStandardAction.IsSecondaryPanelEnabled() ? LocalizeText("Do not show 'Help me choose' panel") : LocalizeText("Show 'Help me choose' panel");
        _cmnuSettings.PlacementTarget = btnMenu;
        _cmnuSettings.IsOpen = true;
    }
    /// <summary>
    /// Handles a change of the <see cref="ServerLinkManager"/> connection state.
    /// </summary>
    private void serverLinkManager_StatusChanged(object sender, EventArgs e)
    {
        if (ServerLinkManager.GetConnectionState() == ConnectionState.NotConfigured && AddActionMode != AddActionMode.ActionCatalog)
            SetAddActionMode();
        SetAvailabilityOfControls();
    }
    /// <summary>
    /// Handles a change of the <see cref="ServerLinkManager"/> server links.
    /// </summary>
    private void serverLinkManager_ConfigurationChanged(object sender, EventArgs e)
    {
        if (ServerLinkManager.GetConnectionState() == ConnectionState.NotConfigured && AddActionMode != AddActionMode.ActionCatalog)
            SetAddActionMode();
        SetAvailabilityOfControls();
    }

    private void rsAddActionMode_SelectionChanged(object sender, StringEventArgs e)
    {
        SelectedAddActionMode = AddActionMode;
        SetAvailabilityOfControls();
        Refresh();
        // better focus usability
        Morph.Wpf.Common.Utils.DispatcherUtils.DoEvents();
        SetInitialFocus();
    }

    /// <summary>
    /// Sets the add action mode.
    /// </summary>
    private void SetAddActionMode()
    {
        // The handler is detached while the mode is set in code. Otherwise it would store the
        // forced catalog mode in SelectedAddActionMode and lose the remembered choice.
        rsAddActionMode.SelectionChanged -= rsAddActionMode_SelectionChanged;
        if (ServerLinkManager.GetConnectionState() == ConnectionState.NotConfigured)
        {
            AddActionMode = AddActionMode.ActionCatalog;
        }
        else
        {
            AddActionMode = SelectedAddActionMode;
        }
        Refresh();
        rsAddActionMode.SelectionChanged += rsAddActionMode_SelectionChanged;
    }
    /// <summary>
    /// Sets the availability of controls.
    /// </summary>
    private void SetAvailabilityOfControls()
    {
        // only standard mode when server link is not configured
        WpfUtil.SetVisibility(ServerLinkManager.GetConnectionState() != ConnectionState.NotConfigured, rsAddActionMode);
        // Exactly one of the two panels is visible at a time.
        WpfUtil.SetVisibility(AddActionMode == AddActionMode.ActionCatalog, ctlAddStandardAction);
        WpfUtil.SetVisibility(AddActionMode == AddActionMode.Assets, ctlAddAssetAction);

        ctlAddStandardAction.UpdateVisibility();
    }
    /// <summary>
    /// Shows/hides help descriptions of actions.
    /// </summary>
    private void ShowHideDescriptions()
    {
        // The toggled value is stored in the configuration first and then applied, so the next
        // load restores it.
        Global.Configuration.ActionCatalog.AreDescriptionsVisible = !Global.Configuration.ActionCatalog.AreDescriptionsVisible;
        ShowDescriptions = Global.Configuration.ActionCatalog.AreDescriptionsVisible;
    }
    /// <summary>
    /// Shows/hides the help me choose panel.
    /// </summary>
    private void ShowHideHelpMeChoose()
    {
        Global.Configuration.ActionCatalog.IsHelpMeChooseVisible = !Global.Configuration.ActionCatalog.IsHelpMeChooseVisible;
        ctlAddStandardAction.SetSecondaryPanelEnabled(Global.Configuration.ActionCatalog.IsHelpMeChooseVisible);
    }
    /// <summary>
    /// Refreshes the table list.
    /// </summary>
    private void Refresh()
    {
        // Asset loading is started here and not awaited.
        if (AddActionMode == AddActionMode.ActionCatalog)
            ctlAddStandardAction.RefreshCategories();
        else
            ctlAddAssetAction.LoadAsync();
    }
    /// <summary>
    /// Goes one step back in the navigation: From an table (detail) to the group, or from the group to the desktop.
    /// </summary>
    private void GoBack()
    {
        if (GetWorkArea().SelectedTableControl != null)
            GetSideBar().OpenTableControl(true, true, false);
        else
            GetSideBar().OpenDesktopControl();
    }
    public override void SetInitialFocus()
    {
        if (AddActionMode == AddActionMode.ActionCatalog)
            ctlAddStandardAction.FocusSearchBox();
        else
            ctlAddAssetAction.ClearQuery();
    }
    /// <summary>
    /// Cancels an asset load that may still be running from Refresh.
    /// </summary>
    public override void Dispose()
    {
        ctlAddAssetAction.CancelPending();
    }
    /// <summary>
    /// Flashes the control background.
    /// </summary>
    public void Flash()
    {
        if (AddActionMode == AddActionMode.ActionCatalog)
            ctlAddStandardAction.FlashCategories();
        else
            ctlAddAssetAction.FocusSelectedTab();
    }
    /// <summary>
    /// Shows hidden actions dialog.
    /// </summary>
    /// <param name="filter">certain filter string (maybe empty)</param>
    public void ShowHiddenActionsDialog(string filter)
    {
        // Refresh is handed to the dialog so it can reload the current panel.
        HiddenActionsDialog.ShowHiddenActionsDialog(filter, 
            Refresh, Window.GetWindow(this));
    }
    #endregion

    #region --Public properties--

    /// <summary>
    /// Selects the specified category.
    /// </summary>
    /// <param name="categoryName">Name of the category (maybe empty).</param>
    /// <param name="tag">The tag (maybe empty).</param>
    public void SelectCategory(string categoryName = "", string tag = "")
    {
        // set to action catalog mode
        AddActionMode = AddActionMode.ActionCatalog;
        // select category
        ctlAddStandardAction.SelectCategory(categoryName, tag);
    }
    /// <summary>
    /// Gets or sets a value indicating whether descriptions should be shown.
    /// </summary>
    /// <value>
    /// <c>true</c> if the descriptions should be shown; otherwise, <c>false</c>.
    /// </value>
    private bool ShowDescriptions
    {
        // Read from the standard panel only; the asset panel only receives the value.
        get { return ctlAddStandardAction.GetShowDescriptions(); }
        set
        {
            ctlAddStandardAction.SetShowDescriptions(value);
            ctlAddAssetAction.SetPanelsEnabled(value);
        }
    }
    /// <summary>
    /// Gets or sets the current add action mode.
    /// </summary>
    public AddActionMode AddActionMode
    {
        // The mode is the index of the selected radio button, so the order of the buttons must
        // match the AddActionMode values.
        get { return (AddActionMode)rsAddActionMode.SelectedIndex; }
        set
        {
            // Availability is updated here too, so every change of mode also switches the visible
            // panel.
            rsAddActionMode.SelectedIndex = (int)value;
            SetAvailabilityOfControls();
        }
    }

    /// <summary>
    /// Static, so the chosen mode is shared by all instances and is restored each time the control
    /// is loaded again.
    /// </summary>
    public static AddActionMode SelectedAddActionMode { get; set; }


    #endregion
}
