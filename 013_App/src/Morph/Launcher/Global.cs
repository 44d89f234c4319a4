/*
 * Holds the launcher's process-wide state and its startup and shutdown sequence. Initialize hooks
 * both unhandled-exception events, wires Dialog's exception callback and icon, configures
 * networking, and overrides the WPF default language and TextBlock font. Start then creates the
 * data folder, loads the launcher and desktop configuration, initializes the data connector
 * repositories, builds the main window and hands it to Dialog and ProgressManager before
 * LauncherController starts. Exit saves the configuration and stops the controller. The path
 * properties are recomputed on every read, and both crash handlers set IsErrorShutdown before
 * shutting the application down.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls;
using Morph.Engine.RunSession;
using Morph.Progress;
using Morph.Scheduler;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.Util;

namespace Morph.Launcher
{
    static class Global
    {
        /// <summary>
        /// Replaced by a fresh instance on every ReadConfiguration call and written back by
        /// SaveConfiguration during Exit.
        /// </summary>
        public static Configuration Configuration { get; private set; }
        public static DesktopConfiguration DesktopConfiguration { get; private set; }

        public static MainWindow MainWindow { get; private set; }

        public static LauncherSpacesCollection SpacesCollection { get; set; } = new LauncherSpacesCollection();

        public static Scheduler<JobBase> Scheduler { get; set; }

        public static RunSessionManager RunSessionManager = new RunSessionManager();

        public static bool IsErrorShutdown { get; private set; }

        /// <summary>
        /// Expects Application.Current to exist. OverrideMetadata throws when the same type's
        /// metadata is overridden twice, so a second call fails after the exception handlers have
        /// been registered again.
        /// </summary>
        public static void Initialize()
        {
            // Both handlers are needed: the AppDomain event sees exceptions from any thread, while
            // the dispatcher event sees only those raised on the UI thread.
            AppDomain.CurrentDomain.UnhandledException += domain_UnhandledException;
            Application.Current.DispatcherUnhandledException += application_DispatcherUnhandledException;

            // Lets Dialog report its own errors through the same message box as the rest of the
            // launcher.
            Dialog.ExceptionHandlerCallback = HandleException;
            Dialog.DefaultIcon = Icon;

            NetworkUtil.ConfigureNetwork();

            // Setting global UI language to culture of the OS
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(
                XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Setting a better default font
            TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(
                new FontFamily("Segoe UI")));
        }

        public static void Start(bool minimized)
        {
            // The folder must exist before the configuration is saved under it; only AppDataPath
            // itself is created, not Logs or Temp.
            InitializeDirectories();
            ReadConfiguration();

            DesktopConfiguration = new DesktopConfiguration();
            DesktopConfiguration.Read();

            DataConnectorRepositoryManager.Initialize();

            // Showing main window
            MainWindow = new MainWindow();
            // Dialog and ProgressManager receive the window before the controller starts, so they
            // already hold it once jobs run.
            Dialog.MainWindow = MainWindow;
            ProgressManager.MainWindow = MainWindow;
            // When minimized is true, the window is created but hidden rather than minimized to
            // the taskbar.
            if (minimized)
                MainWindow.Hide();
            else
                MainWindow.Show();

            // Starting jobs
            LauncherController.Start();
        }

        public static void Exit()
        {
            // With exit code 100, the configuration is not saved and the controller is not
            // stopped; any other code runs both, saving first.
            if (Environment.ExitCode != 100)
            {
                SaveConfiguration();
                LauncherController.Stop();
            }
        }

        private static void InitializeDirectories()
        {
            if (!Directory.Exists(AppDataPath))
                Directory.CreateDirectory(AppDataPath);
        }

        public static string AppDataPath
        {
            // Nested inside DesktopDataPath, so the launcher's folder sits one level below the
            // folder that also holds TempPath.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordaNix", "Launcher"); }
        }

        public static string DesktopDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordaNix"); }
        }

        public static string TempPath
        {
            get { return Path.Combine(Global.DesktopDataPath, "Temp"); }
        }

        public static string LogsPath
        {
            get { return Path.Combine(AppDataPath, "Logs"); }
        }

        public static string LogFilePath
        {
            get { return Path.Combine(LogsPath, "launcher.log"); }
        }

        public static string DebugLogFilePath
        {
            get { return Path.Combine(AppDataPath, "debug.log"); }
        }

        public static string ConfigFilePath
        {
            // The file name is derived from the product name, so a different product name reads
            // and writes a different configuration file.
            get { return Path.Combine(AppDataPath, WpfUtil.GetApplicationProductName() + ".config.xml"); }
        }

        public static string ExePath
        {
            get { return Assembly.GetEntryAssembly().Location; }
        }

        public static string DesktopExePath
        {
            // Registry.GetValue returns null when the key is missing and the empty-string default
            // when only the value name is missing.
            get { return (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\TordaNix", "ApplicationPath", string.Empty); }
        }

        public static string DesktopExeFolderPath
        {
            get { return Path.GetDirectoryName(DesktopExePath); }
        }

        public static void ReadConfiguration()
        {
            try
            {
                // Configuration is assigned before Read, so even when Read throws, the property
                // holds a new instance rather than the previous one or null.
                Configuration = new Configuration();
                Configuration.Read(ConfigFilePath);
            }
            catch (Exception ex)
            {
                HandleException(ex, "read configuration");
            }
        }

        public static void SaveConfiguration()
        {
            try
            {
                Configuration.Save(ConfigFilePath);
            }
            catch (Exception ex)
            {
                HandleException(ex, "save configuration");
            }
        }

        public static void OpenFileInDesktopApp(string projectFileName, string args = null)
        {
            try
            {
                // For file a b.proj and args -r, the command line is the quoted file name followed
                // by a space and -r; args that already begin with a space get no second one.
                string projectArg = StringUtil.InDoubleQuotes(projectFileName);
                if (!string.IsNullOrEmpty(args))
                    projectArg += StringUtil.PrependIfNotStartsWith(args, " ");
                System.Diagnostics.Process.Start(DesktopExePath, projectArg);
            }
            catch (Exception ex)
            {
                // Failures are shown as a message owned by MainWindow and are not rethrown.
                MessageBoxHelper.ErrorMessageBox("Cannot open project. An error has occured:\r\n" + ex.Message, MainWindow);
            }
        }

        public static ImageSource GetImageSource(string name)
        {
            return ResourceHelper.GetImageSource(name);
        }

        public static ImageSource Icon
        {
            get { return ResourceHelper.GetIconSource("Icon"); }
        }


        /// <summary>
        /// This event can fire on any thread, so the UI work is marshalled to the dispatcher with
        /// Invoke, and exit code 1 marks the crash shutdown.
        /// </summary>
        private static void domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                // Clears any wait cursor so the dialog can be used.
                Mouse.OverrideCursor = null;
                ExceptionDialog.ShowExceptionDialog(ex);
                IsErrorShutdown = true;
                Application.Current.Shutdown(1);
            }));
        }

        private static void application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Mouse.OverrideCursor = null;
            // Marking the exception handled stops WPF from ending the process itself, so the
            // dialog appears first; the following Shutdown uses the default exit code 0.
            e.Handled = true;
            ExceptionDialog.ShowExceptionDialog(e.Exception);
            IsErrorShutdown = true;
            if (Application.Current != null)
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Appends the operation when one is given; for example, "save configuration" adds the line
        /// "Operation: save configuration.". Any exception from showing the box is swallowed, so
        /// this handler never throws back into its caller.
        /// </summary>
        public static void HandleException(Exception ex, string operation = null)
        {
            try
            {
                string s = "An error has occured:\r\n" + ex.Message + "\r\nPlease contact support.";
                if (!string.IsNullOrEmpty(operation))
                    s += "\r\nOperation: " + operation + ".";
                MessageBoxHelper.ErrorMessageBox(s);
            }
            catch
            {
            }
        }
    }
}
