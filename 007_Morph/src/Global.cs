/*
 * Prepares localization at startup: Start picks a UI language from the current UI culture, then
 * loads localization resources from this assembly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.Server.BusinessLogic;
using Localizer = Morph.CSContracts.Localization.Localizer;

namespace Morph
{
  internal static class Global
  {
    #region PUBLIC

    public static void Start()
    {
      LoadLocalizationResources();
    }

    public static string ExeFolderPath => Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

    #endregion

    #region PRIVATE

    private static void LoadLocalizationResources()
    {
      TryInitializeUILanguage();
      Localizer.LoadResources(Assembly.GetExecutingAssembly());
    }

    private static void TryInitializeUILanguage()
    {
      string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
      Language language;
      // Builds the enum name from the two-letter code with its first letter upper-cased, e.g. "de"
      // becomes "De"; if no Language member matches, language keeps its default value and that is
      // what gets assigned.
      Enum.TryParse($"{lang[0].ToString().ToUpper()}{lang[1]}", out language);
      Localizer.Language = language;
    }

    #endregion
  }
}
