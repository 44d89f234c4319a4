using System.Collections.Generic;
using Microsoft.FSharp.Core;
using System.Collections;
using Morph.Engine.Licensing.Types;

/// <summary>
/// Structural comparison, hashing and equality for ServerFeatures and LicenseFeatures records, with
/// every flag taken as 0 or 1 so results stay small and ordered.
/// </summary>
internal static class LicenseFeatureComparer
{
  /// <summary>
  /// Orders by unrestrictServerApiSpaces, unrestrictServerApiMethods, sftpServerAllowed, advancedTriggersAllowed, pipelinesAllowed in that sequence; the first differing flag decides, and
  /// false sorts before true, so the result is always -1, 0 or 1.
  /// </summary>
  internal static int CompareServerFeatures(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    int result;
    result = (left.unrestrictServerApiSpaces ? 1 : 0) - (right.unrestrictServerApiSpaces ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.unrestrictServerApiMethods ? 1 : 0) - (right.unrestrictServerApiMethods ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.sftpServerAllowed ? 1 : 0) - (right.sftpServerAllowed ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.advancedTriggersAllowed ? 1 : 0) - (right.advancedTriggersAllowed ? 1 : 0);
    if (result != 0)
      return result;

    return (left.pipelinesAllowed ? 1 : 0) - (right.pipelinesAllowed ? 1 : 0);
  }

  /// <summary>
  /// Checks multiAccountsAllowed to serverApiAllowed first and only then falls through to the five later flags, so those four
  /// flags outrank the rest in the ordering.
  /// </summary>
  internal static int CompareServerFeaturesWithTail(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    int result;
    result = (left.multiAccountsAllowed ? 1 : 0) - (right.multiAccountsAllowed ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.externalServerJournal ? 1 : 0) - (right.externalServerJournal ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.dataCatalogAllowed ? 1 : 0) - (right.dataCatalogAllowed ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.serverApiAllowed ? 1 : 0) - (right.serverApiAllowed ? 1 : 0);
    if (result != 0)
      return result;

    // Passing null for the Unit argument is fine because it is never read.
    return CompareServerFeatures(left, right, null);
  }

  /// <summary>
  /// Same ordering as CompareServerFeatures, flag for flag; changing one without the other makes
  /// the tail comparers disagree.
  /// </summary>
  internal static int CompareServerFeaturesBase(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    int result;
    result = (left.unrestrictServerApiSpaces ? 1 : 0) - (right.unrestrictServerApiSpaces ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.unrestrictServerApiMethods ? 1 : 0) - (right.unrestrictServerApiMethods ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.sftpServerAllowed ? 1 : 0) - (right.sftpServerAllowed ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.advancedTriggersAllowed ? 1 : 0) - (right.advancedTriggersAllowed ? 1 : 0);
    if (result != 0)
      return result;

    return (left.pipelinesAllowed ? 1 : 0) - (right.pipelinesAllowed ? 1 : 0);
  }

  internal static int CompareServerFeaturesFromTail(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    int result;
    result = (left.multiAccountsAllowed ? 1 : 0) - (right.multiAccountsAllowed ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.externalServerJournal ? 1 : 0) - (right.externalServerJournal ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.dataCatalogAllowed ? 1 : 0) - (right.dataCatalogAllowed ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.serverApiAllowed ? 1 : 0) - (right.serverApiAllowed ? 1 : 0);
    if (result != 0)
      return result;

    return CompareServerFeaturesBase(left, right, null);
  }

  /// <summary>
  /// Combines the flags from last to first; externalIdentityProvidersAllowed and multiSpacesAllowed are hashed here but do not appear in the
  /// comparers.
  /// </summary>
  internal static int HashServerFeatures(ServerFeatures features, Unit unit)
  {
    int hash;
    hash = 0;
    // Each step adds the golden-ratio constant 0x9E3779B9 (as a signed int) to the flag plus a
    // shifted mix of the running hash; overflow wraps silently. Starting from 0 with pipelinesAllowed true
    // gives -1640531527 + 1 = -1640531526.
    hash = -1640531527 + ((features.pipelinesAllowed ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.advancedTriggersAllowed ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.sftpServerAllowed ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.unrestrictServerApiMethods ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.unrestrictServerApiSpaces ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.serverApiAllowed ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.dataCatalogAllowed ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.externalServerJournal ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.multiAccountsAllowed ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.multiSpacesAllowed ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.externalIdentityProvidersAllowed ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    return hash;
  }
  /// <summary>
  /// Ignores externalIdentityProvidersAllowed and multiSpacesAllowed, so two values equal here may still hash differently under
  /// HashServerFeatures.
  /// </summary>
  internal static bool EqualServerFeatures(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    return ((left.multiAccountsAllowed ? 1 : 0) == (right.multiAccountsAllowed ? 1 : 0) && (left.externalServerJournal ? 1 : 0) == (right.externalServerJournal ? 1 : 0) && (left.dataCatalogAllowed ? 1 : 0) == (right.dataCatalogAllowed ? 1 : 0) && (left.serverApiAllowed ? 1 : 0) == (right.serverApiAllowed ? 1 : 0) && (left.unrestrictServerApiSpaces ? 1 : 0) == (right.unrestrictServerApiSpaces ? 1 : 0) && (left.unrestrictServerApiMethods ? 1 : 0) == (right.unrestrictServerApiMethods ? 1 : 0) && (left.sftpServerAllowed ? 1 : 0) == (right.sftpServerAllowed ? 1 : 0) && (left.advancedTriggersAllowed ? 1 : 0) == (right.advancedTriggersAllowed ? 1 : 0) && (left.pipelinesAllowed ? 1 : 0) == (right.pipelinesAllowed ? 1 : 0));
  }

  /// <summary>
  /// Adds multiSpacesAllowed to the comparison but still leaves out externalIdentityProvidersAllowed.
  /// </summary>
  internal static bool EqualServerFeaturesExtended(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    return ((left.multiSpacesAllowed ? 1 : 0) == (right.multiSpacesAllowed ? 1 : 0) && (left.multiAccountsAllowed ? 1 : 0) == (right.multiAccountsAllowed ? 1 : 0) && (left.externalServerJournal ? 1 : 0) == (right.externalServerJournal ? 1 : 0) && (left.dataCatalogAllowed ? 1 : 0) == (right.dataCatalogAllowed ? 1 : 0) && (left.serverApiAllowed ? 1 : 0) == (right.serverApiAllowed ? 1 : 0) && (left.unrestrictServerApiSpaces ? 1 : 0) == (right.unrestrictServerApiSpaces ? 1 : 0) && (left.unrestrictServerApiMethods ? 1 : 0) == (right.unrestrictServerApiMethods ? 1 : 0) && (left.sftpServerAllowed ? 1 : 0) == (right.sftpServerAllowed ? 1 : 0) && (left.advancedTriggersAllowed ? 1 : 0) == (right.advancedTriggersAllowed ? 1 : 0) && (left.pipelinesAllowed ? 1 : 0) == (right.pipelinesAllowed ? 1 : 0));
  }
  /// <summary>
  /// Compares only commandLineMode to desktopScheduler and then serverFeatures; unlimitedTransformations, unlimitedIterations and executePrograms never affect the order although
  /// equality and hashing use them.
  /// </summary>
  internal static int CompareLicenseFeatureSets(LicenseFeatures left, LicenseFeatures right, Unit unit)
  {
    int result;
    result = (left.commandLineMode ? 1 : 0) - (right.commandLineMode ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.fetchEmail ? 1 : 0) - (right.fetchEmail ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.fileTransfer ? 1 : 0) - (right.fileTransfer ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.desktopScheduler ? 1 : 0) - (right.desktopScheduler ? 1 : 0);
    if (result != 0)
      return result;

    // serverFeatures is an optional ServerFeatures; F# generic comparison treats None as less than Some.
    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<ServerFeatures>>(LanguagePrimitives.GenericComparer, left.serverFeatures, right.serverFeatures);
  }
  /// <summary>
  /// Same ordering, but the caller's comparer is used for serverFeatures so nested comparison follows it.
  /// </summary>
  internal static int CompareLicenseFeatureSetsWithComparer(IComparer comparer, LicenseFeatures left, LicenseFeatures right, Unit unit)
  {
    int result;
    result = (left.commandLineMode ? 1 : 0) - (right.commandLineMode ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.fetchEmail ? 1 : 0) - (right.fetchEmail ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.fileTransfer ? 1 : 0) - (right.fileTransfer ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.desktopScheduler ? 1 : 0) - (right.desktopScheduler ? 1 : 0);
    if (result != 0)
      return result;

    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<ServerFeatures>>(comparer, left.serverFeatures, right.serverFeatures);
  }
  internal static int HashLicenseFeatureSet(IEqualityComparer comparer, LicenseFeatures features, Unit unit)
  {
    int hash;
    hash = 0;
    // serverFeatures is hashed first through the supplied comparer, then the flags from desktopScheduler down to unlimitedTransformations.
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ServerFeatures>>(comparer, features.serverFeatures) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.desktopScheduler ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.fileTransfer ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.fetchEmail ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.commandLineMode ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.executePrograms ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.unlimitedIterations ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.unlimitedTransformations ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    return hash;
  }
  /// <summary>
  /// A null right side is unequal; left is dereferenced without a check, so it must not be null.
  /// </summary>
  internal static bool EqualLicenseFeatureSets(LicenseFeatures left, LicenseFeatures right, IEqualityComparer comparer, Unit unit)
  {
    if (right == null)
      return false;

    // All seven flags must match before serverFeatures is compared through the comparer.
    if (left.unlimitedTransformations == right.unlimitedTransformations && left.unlimitedIterations == right.unlimitedIterations && left.executePrograms == right.executePrograms && left.commandLineMode == right.commandLineMode && left.fetchEmail == right.fetchEmail && left.fileTransfer == right.fileTransfer && left.desktopScheduler == right.desktopScheduler)
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ServerFeatures>>(comparer, left.serverFeatures, right.serverFeatures);
    else
      return false;
  }
}
