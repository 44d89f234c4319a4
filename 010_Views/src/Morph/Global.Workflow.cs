using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.Workflow;
using Morph.Workflow.WorkArea;
using Morph.CSContracts;
using Morph.DataConnectors;
using Morph.DataDrivers;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Licensing;

namespace Morph
{
    internal static partial class Global
    {
        /// <summary>
        /// The desktop's main window; it holds the three app controls (workflow, explorer, file manager).
        /// </summary>
        public static MainWindow MainWindow { get; private set; }

        public static WorkflowAppControl WorkflowAppControl => MainWindow?.WorkflowAppControl;

        public static Views.MainTabsControl ExplorerAppControl => MainWindow?.ExplorerAppControl;

        public static Views.MainScreenHost FileManagerAppControl => MainWindow?.FileManagerAppControl;

        /// <summary>
        /// The work area of the workflow editor, its open project and that project's selected module.
        /// </summary>
        public static WorkAreaControl WorkArea => WorkflowAppControl?.WorkArea;

        public static Project Project => WorkflowAppControl?.Project;

        public static Module Module => WorkflowAppControl?.Module;

        public static Views.SidebarHost SideBar => WorkflowAppControl?.SideBar;

        /// <summary>
        /// The check for new versions that the main window runs when it is loaded (the daily automatic check) and from its
        /// update command (the manual check).
        /// </summary>
        public static DesktopUpdateChecker UpdateChecker { get; } = new DesktopUpdateChecker();

        /// <summary>
        /// The splash screen of a plain launch (ShowSplashScreen); Start closes it once the main window shows.
        /// </summary>
        private static Window _splashScreen;

        /// <summary>
        /// Shown by Bootstrapper.OnStartup for a launch with no arguments, before the start-up work: a small borderless
        /// window with the product name (the tree holds no splash image and no splash page of this version).
        /// </summary>
        public static void ShowSplashScreen()
        {
            _splashScreen = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = new TextBlock { Text = AppUtil.GetApplicationProductName(null), FontSize = 24, Margin = new Thickness(48, 32, 48, 32) }
            };
            _splashScreen.Show();
        }

        /// <summary>
        /// Opens the desktop after Initialize (Bootstrapper.OnStartup): the configuration, the start-up steps of a run that
        /// the headless run (Program.RunAsync3) takes too (data drivers, server client, SSL settings, data types map,
        /// licence from the configuration, connector repository), the catalogues of actions and connectors (ActionRegistry,
        /// DataConnectorRegistry: the add-action panel, the action editors and the connector dialogs read them; nothing
        /// else loads them), the action panel's search index (ActionSearchCoordinator, built in the background from the
        /// loaded actions; its searches wait for it), then the main window. A project named on the command
        /// line is opened by the workflow editor when it loads (WorkflowAppControl.ProcessCommandLine).
        /// </summary>
        public static async Task Start()
        {
            ReadConfiguration();
            ApplyPreferences();
            DataDriversBootstrap.Initialize();
            ExtendedMorphSdkGlobalConfigurator.ConfigureDesktopClient();
            await UpdateSslManagerConfiguration();
            InitializeDataTypesMap();
            await LicenseManager.InitializeFromConfigAsync();
            DataConnectorRepositoryManager.Connect();
            ActionRegistry.LoadActions();
            ActionSearchCoordinator.InitializeInBackground(System.Threading.CancellationToken.None);
            DataConnectorRegistry.Initialize();

            MainWindow = new MainWindow();
            Application.Current.MainWindow = MainWindow;
            Dialog.MainWindow = MainWindow;
            MainWindow.Show();

            _splashScreen?.Close();
            _splashScreen = null;
        }
    }
}
