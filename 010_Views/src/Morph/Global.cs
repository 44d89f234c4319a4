using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph
{
    /// <summary>
    /// The desktop's global state: its folders, the shared services (credential vault, file session pool, data types
    /// map), the images and cursors its views share, and the handling of errors. The pieces that hold the
    /// configuration, the main window and the command line stand in the other Global.*.cs files.
    /// </summary>
    internal static partial class Global
    {
        #region Folders and files

        /// <summary>
        /// The desktop's data folder under the user's local application data; the launcher reads the desktop's
        /// configuration and temp files from the same folder.
        /// </summary>
        public static string DesktopDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordaNix"); }
        }

        public static string AppDataPath
        {
            get { return DesktopDataPath; }
        }

        public static string TempPath
        {
            get { return Path.Combine(DesktopDataPath, "Temp"); }
        }

        /// <summary>
        /// The folder of the daily rolling debug logs (Bootstrapper.OnStartup sets the log up there).
        /// </summary>
        public static string DebugLogPath
        {
            get { return Path.Combine(AppDataPath, "Logs"); }
        }

        /// <summary>
        /// The folder where license key files are saved (LicenseManager names them License_*.key).
        /// </summary>
        public static string LicenseKeysPath
        {
            get { return Path.Combine(AppDataPath, "LicenseKeys"); }
        }

        /// <summary>
        /// The default folder for new data files, such as a new data connector repository.
        /// </summary>
        public static string DataPath
        {
            get { return Path.Combine(AppDataPath, "Data"); }
        }

        public static string ExePath
        {
            get { return Assembly.GetEntryAssembly().Location; }
        }

        public static string ExeFolderPath
        {
            get { return Path.GetDirectoryName(ExePath); }
        }

        public static string ProjectFileExtension
        {
            get { return ".morph"; }
        }

        public static string LicenseFileExtension
        {
            get { return ".key"; }
        }

        public static string ProductName
        {
            get { return AppUtil.GetApplicationProductName(null); }
        }

        /// <summary>
        /// The name of the server product (the file download response editor names it in its error), as the
        /// contracts describe the server's system: KnownSystem.TordaNixServer.
        /// </summary>
        public static string MorphServerProductName => LocalizedEnumUtil.GetEnumDescription(global::Morph.CSContracts.Capabilities.KnownSystem.TordaNixServer);

        /// <summary>
        /// The campaign the desktop was installed from, which the licence environment carries (LicenseManager).
        /// Nothing in this tree records one (no installer setting; the command-line runner passes none), so none.
        /// </summary>
        public static string Campaign => null;

        private static void InitializeDirectories()
        {
            foreach (string path in new[] { AppDataPath, TempPath, DebugLogPath, LicenseKeysPath })
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
        }

        #endregion

        #region Shared services

        /// <summary>
        /// Server sessions and credentials, repository passwords: the desktop's vault in its data folder.
        /// </summary>
        public static IDesktopCredentialVault CredentialVault { get; } = new DesktopCredentialVault(Path.Combine(AppDataPath, "Credentials"), "CredentialVault");

        /// <summary>
        /// The SFTP sessions that the file views and the file manager share.
        /// </summary>
        public static IFileSessionPool FileSessionPool { get; } = new InMemorySessionPool();

        /// <summary>
        /// The product news feed the home screen lists and the news settings dialog edits; the workflow editor starts
        /// its download when the news settings ask for it.
        /// </summary>
        public static NewsFeedLoader NewsFeed { get; } = new NewsFeedLoader();

        /// <summary>
        /// The database types map: the file the configuration names (DataTypesMapFilePath, which the launcher reads
        /// from the same configuration), else DataTypesMaps.xml beside the program; set by InitializeDataTypesMap.
        /// </summary>
        public static DataTypesMap DataTypesMap { get; private set; }

        /// <summary>
        /// Reads the data types map and stores it for the drivers, which read it from DataTypesMapStorage. It must
        /// run before a project is read or run.
        /// </summary>
        public static void InitializeDataTypesMap()
        {
            var dataTypesMap = new DataTypesMap();
            dataTypesMap.ReadFile(Configuration?.DataTypesMapFilePath, ExeFolderPath);
            DataTypesMap = dataTypesMap;
            if (!DataTypesMapStorage.IsDataTypesMapStored)
            {
                DataTypesMapStorage.StoreDataTypesMap(dataTypesMap);
            }
        }

        #endregion

        #region Start

        public static bool IsErrorShutdown { get; private set; }

        /// <summary>
        /// Sets up what the desktop needs before its window opens: the handlers of unhandled exceptions, the dialogs'
        /// error handler and icon, the network settings, and the UI language and font.
        /// </summary>
        public static void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += domain_UnhandledException;
            Application.Current.DispatcherUnhandledException += application_DispatcherUnhandledException;

            Dialog.ExceptionHandlerCallback = HandleException;
            Dialog.DefaultIcon = Icon;

            NetworkUtil.ConfigureNetwork();
            InitializeDirectories();
            LoadLocalizationResources();

            // The UI language follows the culture of the OS.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(
                XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
            TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(
                new FontFamily("Segoe UI")));
        }

        /// <summary>
        /// The UI language follows the two-letter code of the UI culture ("de" becomes De); the resources are
        /// loaded after it is set, so that they match it. A code that names no language leaves the default.
        /// </summary>
        private static void LoadLocalizationResources()
        {
            string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            Language language;
            Enum.TryParse($"{lang[0].ToString().ToUpper()}{lang[1]}", out language);
            Localizer.Language = language;
            Localizer.LoadResources(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Opens a project in a second copy of the desktop: the project path in quotes, then any further arguments.
        /// </summary>
        public static void OpenProjectInNewInstance(string projectFileName, string args = null)
        {
            try
            {
                string projectArg = StringUtil.InDoubleQuotes(projectFileName);
                if (!string.IsNullOrEmpty(args))
                {
                    projectArg += StringUtil.PrependIfNotStartsWith(args, " ");
                }
                Process.Start(ExePath, projectArg);
            }
            catch (Exception ex)
            {
                HandleException(ex, "open project in a new window", projectFileName);
            }
        }

        /// <summary>
        /// Opens a web page given by its address in the default browser.
        /// </summary>
        public static void OpenPage(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                HandleException(ex, "open web page", url);
            }
        }

        /// <summary>
        /// Opens the desktop's user guide on the help site that the code names (help.tordanix.com/user-guide-windows).
        /// </summary>
        public static void OpenHelp()
        {
            OpenPage("https://help.tordanix.com/user-guide-windows/");
        }

        /// <summary>
        /// Opens the user guide's page of an action (its help topic, ActionInfo.GetCategory); with no topic, the guide.
        /// </summary>
        public static void OpenActionHelp(string helpTopic)
        {
            OpenPage("https://help.tordanix.com/user-guide-windows/" + (helpTopic ?? string.Empty));
        }

        /// <summary>
        /// Opens the help on actions that the add action panel's help command shows: the user guide.
        /// </summary>
        public static void OpenActionsHelp()
        {
            OpenActionHelp(null);
        }

        /// <summary>
        /// Opens the help on describing expressions in words (the AI expression tab and the about console's link): no page
        /// of its own is named, so the user guide.
        /// </summary>
        public static void OpenDescribeExpressionsHelpPage()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the help on a function of the expression language that the function picker's reference link shows
        /// (the selected function's name): no page of its own is named, so the user guide.
        /// </summary>
        public static void OpenFunctionHelp(string functionName)
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the help on the functions of the expression language that the function picker's help link shows: no
        /// page of its own is named, so the user guide.
        /// </summary>
        public static void OpenFunctionsHelp()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the help on data connectors that the data connector dialogs' help buttons show (the shared and the
        /// embedded connectors): no page of its own is named, so the user guide.
        /// </summary>
        public static void OpenDataConnectorsHelp()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the download page of the WebView2 runtime, which the tutorial and the web pages of the desktop need.
        /// </summary>
        public static void OpenWebView2DownloadPage()
        {
            OpenPage("https://developer.microsoft.com/microsoft-edge/webview2/");
        }

        /// <summary>
        /// Opens the page to download a new version from, which the update window's download link shows: no page of its
        /// own is named, so the user guide.
        /// </summary>
        public static void OpenDownloadPage()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the tutorials that the help center, the help panel and the about console link to: no page of its own is named, so the user guide.
        /// </summary>
        public static void OpenTutorials()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the maker's video channel that the help center links to: no page of its own is named, so the user guide.
        /// </summary>
        public static void OpenYouTube()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the product's page that the about dialog and the about toolbar link to: no page of its own is named, so the user guide.
        /// </summary>
        public static void OpenProductPage()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the server product's page that the help center links to: no page of its own is named, so the user guide.
        /// </summary>
        public static void OpenServerPage()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the viewer product's page that the help center links to: no page of its own is named, so the user guide.
        /// </summary>
        public static void OpenCSViewerPage()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the gateway product's page that the help center links to: no page of its own is named, so the user guide.
        /// </summary>
        public static void OpenGatewayPage()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the overview of the data catalog that the catalog browser's help link shows: no page of its own is named, so the user guide.
        /// </summary>
        public static void OpenCatalogOverviewPage()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the user community that the about dialog, the help center and the home screen link to: no page of its
        /// own is named, so the user guide (as OpenDescribeExpressionsHelpPage).
        /// </summary>
        public static void OpenCommunity()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the maker's LinkedIn page that the about dialog, the help center and the home screen link to: no page of
        /// its own is named, so the user guide.
        /// </summary>
        public static void OpenLinkedInPage()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the maker's Twitter page that the about bar links to: no page of its own is named, so the user guide
        /// (as OpenLinkedInPage).
        /// </summary>
        public static void OpenTwitterPage()
        {
            OpenHelp();
        }

        /// <summary>
        /// Opens the tutorial on expressions that the expression dialog's tutorial link shows: no page of its own is
        /// named, so the user guide.
        /// </summary>
        public static void OpenExpressionsTutorial()
        {
            OpenHelp();
        }

        #endregion

        #region Errors

        /// <summary>
        /// Logs the exception and shows it in an error message box; the operation and the details (a file name or
        /// what could not be done) follow the message when given. It never throws.
        /// </summary>
        public static void HandleException(Exception ex, string operation = null, string details = null)
        {
            try
            {
                Loggers.App.Error(ex, "{operation} {details}", operation, details);
                // A wait cursor would cover the message box.
                Mouse.OverrideCursor = null;
                string s = "An error has occured:\r\n" + ex.Message + "\r\nPlease contact support.";
                if (!string.IsNullOrEmpty(operation))
                {
                    s += "\r\nOperation: " + operation + ".";
                }
                if (!string.IsNullOrEmpty(details))
                {
                    s += "\r\n" + details;
                }
                MessageDialogs.ShowError(s, Application.Current?.MainWindow);
            }
            catch
            {
            }
        }

        private static void domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Loggers.App.Fatal(ex, "Unhandled exception");
            Application.Current.Dispatcher.Invoke(() =>
            {
                Errors.UnhandledExceptionDialog.ShowUnhandledExceptionDialog(ex);
                // IsErrorShutdown is set before the shutdown so that closing windows can tell a crash (exit code 1).
                IsErrorShutdown = true;
                Application.Current.Shutdown(1);
            });
        }

        private static void application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Loggers.App.Fatal(e.Exception, "Unhandled exception");
            // Marked handled so the dispatcher does not rethrow it before the message is shown and a clean shutdown starts.
            e.Handled = true;
            Errors.UnhandledExceptionDialog.ShowUnhandledExceptionDialog(e.Exception);
            IsErrorShutdown = true;
            Application.Current?.Shutdown();
        }

        #endregion

        #region Images and cursors

        /// <summary>
        /// An image of the desktop's resources by name (see ImageLoader: a missing image gives a blank placeholder).
        /// </summary>
        public static ImageSource GetImageSource(string name)
        {
            return ImageLoader.Load(name);
        }

        /// <summary>
        /// The image of an action, named after the action's type, from the Actions folder of the resources.
        /// </summary>
        public static ImageSource GetActionImageSource(string name)
        {
            return ImageLoader.Load("Actions/" + name);
        }

        /// <summary>
        /// An image of the report designer, from the Reports folder of the resources.
        /// </summary>
        public static ImageSource GetReportImageSource(string name)
        {
            return ImageLoader.Load("Reports/" + name);
        }

        /// <summary>
        /// The image of a database column type: the type's name after the prefix DbColumnType.
        /// </summary>
        public static ImageSource GetDbColumnTypeImage(DbColumnType type)
        {
            return ImageLoader.Load($"DbColumnType{type}");
        }

        public static ImageSource Icon => ImageLoader.Load("/Icon.ico");

        public static ImageSource ExpressionEditorIcon => ImageLoader.Load("/ExpressionEditor.ico");

        public static ImageSource WarningImageSource => GetImageSource("Warning");

        public static ImageSource InfoImageSource => GetImageSource("Info");

        public static ImageSource ExpressionImageSource => GetImageSource("Expression");

        public static ImageSource ParameterImageSource => GetImageSource("Parameter");

        public static ImageSource OverlaySkippedImageSource => GetImageSource("OverlaySkipped");

        public static ImageSource OverlayInvalidImageSource => GetImageSource("OverlayInvalid");

        public static ImageSource OverlayDisabledImageSource => GetImageSource("OverlayDisabled");

        public static ImageSource OverlayUnavailableImageSource => GetImageSource("OverlayUnavailable");

        public static ImageSource OverlayRefreshImageSource => GetImageSource("OverlayRefresh");

        public static ImageSource OverlayNoteMarkImageSource => GetImageSource("OverlayNoteMark");

        public static ImageSource OverlayEnabledTemporarilyImageSource => GetImageSource("OverlayEnabledTemporarily");

        /// <summary>
        /// The name of the folder image that the folder path boxes of the file commands show on their picker button
        /// (Global.GetImageSource(Global.ImageFolder4)), named after the member as the images above.
        /// </summary>
        public static string ImageFolder4 => "Folder4";

        /// <summary>
        /// The cursor over a drag handle, and the one while dragging.
        /// </summary>
        public static Cursor DragCursor => Cursors.Hand;

        public static Cursor DraggingCursor => Cursors.SizeAll;

        #endregion
    }
}
