/*
 * Holds the Monitor's process-wide state and services. Start loads UI localization, ensures the
 * per-user data folder exists, reads the XML configuration and shows the main window, in that
 * order. Exit saves the configuration back to the same file. HandleException builds a localized
 * error text and shows it, and is shared by the application's unhandled-exception hook and the
 * configuration methods.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.Server.Monitor.Configuration;

namespace Morph.Server.Monitor
{
	static class Global
	{
		/// <summary>
		/// It is assigned during Start, so windows created afterwards (for example
		/// LogSearchDialog's settings) can rely on it being set.
		/// </summary>
		public static AppConfiguration Configuration { get; private set; } = null!;

		public static MainWindow MainWindow { get; private set; } = null!;

		public static void Start()
		{
			// The language is set first so later error messages are localized. The directory must
			// exist before the configuration file inside it is read.
			LoadLocalizationResources();
			InitializeDirectories();
			ReadConfiguration();

			MainWindow = new MainWindow();
			MainWindow.Show();
		}

		public static void Exit()
		{
			SaveConfiguration();
		}

		#region Localization

		static void LoadLocalizationResources()
		{
			TryInitializeUILanguage();
			Localizer.LoadResources(Assembly.GetExecutingAssembly());
		}

		static void TryInitializeUILanguage()
		{
			var twoLetterISOUILanguageName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			var language = Language.English;
			// The code's first letter is upper-cased to match an enum member name, e.g. "fr"
			// becomes "Fr".
			Enum.TryParse($"{twoLetterISOUILanguageName[0].ToString().ToUpper()}{twoLetterISOUILanguageName[1]}", out language);
			Localizer.Language = language;
		}

		#endregion

		#region Paths

		static void InitializeDirectories()
		{
			if (!Directory.Exists(AppDataPath))
			{
				Directory.CreateDirectory(AppDataPath);
			}
		}

		public static string AppDataPath
		{
			get
			{
				// The folder sits under the current user's local application-data folder, so each
				// user has separate settings.
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordaNix", "Hub Monitor");
			}
		}

		public static string ExeFolderPath
		{
			get
			{
				return Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!;
			}
		}

		public static string ConfigFilePath
		{
			get
			{
				// The file name comes from the product name, e.g. a product "Monitor" gives
				// "Monitor.config.xml" in AppDataPath.
				return Path.Combine(AppDataPath, AppUtil.GetApplicationProductName()! + ".config.xml");
			}
		}

		#endregion

		#region Configuration

		public static void ReadConfiguration()
		{
			try
			{
				// The new instance is assigned before Read, so if reading throws, Configuration
				// still holds a default object that SaveConfiguration can write on exit.
				Configuration = new AppConfiguration();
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
				// The null-conditional covers an exit before ReadConfiguration ever ran.
				Configuration?.Save(ConfigFilePath);
			}
			catch (Exception ex)
			{
				HandleException(ex, "save configuration");
			}
		}

		#endregion

		#region Error handling

		/// <summary>
		/// A caller-supplied msg is used as a format string whose {0} receives ex.Message; without
		/// one, a localized default text is used. A non-empty operation adds an "Operation" line.
		/// </summary>
		public static void HandleException(Exception ex, string? operation = null, string? msg = null)
		{
			try
			{

				if (string.IsNullOrEmpty(msg))
				{
					msg = string.Format(Localizer.Localize("An error has occurred:\r\n{0}\r\nPlease contact support."), ex.Message);
				}
				else
				{
					msg = string.Format(msg, ex.Message);
				}

				if (!string.IsNullOrEmpty(operation))
				{ 
					msg += string.Format(Localizer.Localize("\r\nOperation: {0}."), operation);
				}

				// Any failure while reporting is swallowed, so this method never throws back into
				// the unhandled-exception handler that calls it.
				MessageBoxHelper.ErrorMessageBox(msg!);
			}
			catch { }
		}

		#endregion
	}
}
