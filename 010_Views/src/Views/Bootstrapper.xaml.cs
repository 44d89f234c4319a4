namespace Views
{
    // The desktop start, code-behind of Views/Bootstrapper.xaml (split out of Views/Code.cs, the text unchanged).
    public sealed partial class Bootstrapper : System.Windows.Application
    {
        #region Constructors

        public Bootstrapper()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// This is async void, so an exception after an await reaches the dispatcher, not a caller.
        /// </summary>
        protected override async void OnStartup(System.Windows.StartupEventArgs e)
        {
            Morph.CSContracts.Logging.Loggers.App.Verbose(ResourceStrings.ResolveString(548665014));
            base.OnStartup(e);
            // The splash screen appears only for a plain launch with no arguments.
            if(e.Args.Length == 0)
            {
                Morph.Global.ShowSplashScreen();
            }
            // Logging is set up before the command line is parsed, so parse and start-up problems
            // can be logged.
            Morph.CSContracts.Logging.LogConfiguration.Setup(new Morph.CSContracts.Logging.LogConfiguration.Options.DailyRolling(Morph.Global.DebugLogPath, Morph.CSContracts.AppUtil.GetApplicationProductName(null) + ResourceStrings.ResolveString(548664924)).WithAllScopes());
            System.AppContext.SetSwitch(ResourceStrings.ResolveString(548664913), true);
            Morph.Global.CommandLine = new CommandLineParser();
            Morph.Global.CommandLine.Parse(e.Args);
            // Help, verbose and debug runs take the command-line path. The app shuts down with
            // that run's exit code and never reaches Initialize or Start.
            if(Morph.Global.CommandLine.IsHelpRequested() || Morph.Global.CommandLine.IsVerbose() || Morph.Global.CommandLine.IsDebug())
            {
                int exitCode = await Program.RunAsync3();
                Shutdown(exitCode);
                return;
            }
            // Invalid input is shown and logged, but start-up still goes on.
            if(!Morph.Global.CommandLine.HasValidInput())
            {
                MessageDialogs.ShowError(Morph.Global.CommandLine.GetProjectName());
                Morph.CSContracts.Logging.Loggers.App.Error(Morph.Global.CommandLine.GetProjectName());
            }
            Morph.Global.Initialize();
            await Morph.Global.Start();
        }

        /// <summary>
        /// Morph.Global.Exit is skipped only when help was requested.
        /// </summary>
        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            Morph.CSContracts.Logging.Loggers.App.Verbose(ResourceStrings.ResolveString(548664876));
            base.OnExit(e);
            if(!Morph.Global.CommandLine.IsHelpRequested())
            {
                Morph.Global.Exit();
            }
        }

        #endregion Methods
    }
}
