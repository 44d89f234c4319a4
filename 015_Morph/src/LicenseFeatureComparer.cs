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
  /// Orders by mjx, mjy, mjz, mka, mkb in that sequence; the first differing flag decides, and
  /// false sorts before true, so the result is always -1, 0 or 1.
  /// </summary>
  internal static int CompareServerFeatures(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    int result;
    result = (left.mjx ? 1 : 0) - (right.mjx ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mjy ? 1 : 0) - (right.mjy ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mjz ? 1 : 0) - (right.mjz ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mka ? 1 : 0) - (right.mka ? 1 : 0);
    if (result != 0)
      return result;

    return (left.mkb ? 1 : 0) - (right.mkb ? 1 : 0);
  }

  /// <summary>
  /// Checks mjt to mjw first and only then falls through to the five later flags, so those four
  /// flags outrank the rest in the ordering.
  /// </summary>
  internal static int CompareServerFeaturesWithTail(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    int result;
    result = (left.mjt ? 1 : 0) - (right.mjt ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mju ? 1 : 0) - (right.mju ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mjv ? 1 : 0) - (right.mjv ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mjw ? 1 : 0) - (right.mjw ? 1 : 0);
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
    result = (left.mjx ? 1 : 0) - (right.mjx ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mjy ? 1 : 0) - (right.mjy ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mjz ? 1 : 0) - (right.mjz ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mka ? 1 : 0) - (right.mka ? 1 : 0);
    if (result != 0)
      return result;

    return (left.mkb ? 1 : 0) - (right.mkb ? 1 : 0);
  }

  internal static int CompareServerFeaturesFromTail(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    int result;
    result = (left.mjt ? 1 : 0) - (right.mjt ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mju ? 1 : 0) - (right.mju ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mjv ? 1 : 0) - (right.mjv ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.mjw ? 1 : 0) - (right.mjw ? 1 : 0);
    if (result != 0)
      return result;

    return CompareServerFeaturesBase(left, right, null);
  }

  /// <summary>
  /// Combines the flags from last to first; mjr and mjs are hashed here but do not appear in the
  /// comparers.
  /// </summary>
  internal static int HashServerFeatures(ServerFeatures features, Unit unit)
  {
    int hash;
    hash = 0;
    // Each step adds the golden-ratio constant 0x9E3779B9 (as a signed int) to the flag plus a
    // shifted mix of the running hash; overflow wraps silently. Starting from 0 with mkb true
    // gives -1640531527 + 1 = -1640531526.
    hash = -1640531527 + ((features.mkb ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.mka ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.mjz ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.mjy ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.mjx ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.mjw ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.mjv ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.mju ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.mjt ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.mjs ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.mjr ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    return hash;
  }
  /// <summary>
  /// Ignores mjr and mjs, so two values equal here may still hash differently under
  /// HashServerFeatures.
  /// </summary>
  internal static bool EqualServerFeatures(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    return ((left.mjt ? 1 : 0) == (right.mjt ? 1 : 0) && (left.mju ? 1 : 0) == (right.mju ? 1 : 0) && (left.mjv ? 1 : 0) == (right.mjv ? 1 : 0) && (left.mjw ? 1 : 0) == (right.mjw ? 1 : 0) && (left.mjx ? 1 : 0) == (right.mjx ? 1 : 0) && (left.mjy ? 1 : 0) == (right.mjy ? 1 : 0) && (left.mjz ? 1 : 0) == (right.mjz ? 1 : 0) && (left.mka ? 1 : 0) == (right.mka ? 1 : 0) && (left.mkb ? 1 : 0) == (right.mkb ? 1 : 0));
  }

  /// <summary>
  /// Adds mjs to the comparison but still leaves out mjr.
  /// </summary>
  internal static bool EqualServerFeaturesExtended(ServerFeatures left, ServerFeatures right, Unit unit)
  {
    return ((left.mjs ? 1 : 0) == (right.mjs ? 1 : 0) && (left.mjt ? 1 : 0) == (right.mjt ? 1 : 0) && (left.mju ? 1 : 0) == (right.mju ? 1 : 0) && (left.mjv ? 1 : 0) == (right.mjv ? 1 : 0) && (left.mjw ? 1 : 0) == (right.mjw ? 1 : 0) && (left.mjx ? 1 : 0) == (right.mjx ? 1 : 0) && (left.mjy ? 1 : 0) == (right.mjy ? 1 : 0) && (left.mjz ? 1 : 0) == (right.mjz ? 1 : 0) && (left.mka ? 1 : 0) == (right.mka ? 1 : 0) && (left.mkb ? 1 : 0) == (right.mkb ? 1 : 0));
  }
  /// <summary>
  /// Compares only kin to kiq and then kir; kik, kil and kim never affect the order although
  /// equality and hashing use them.
  /// </summary>
  internal static int CompareLicenseFeatureSets(LicenseFeatures left, LicenseFeatures right, Unit unit)
  {
    int result;
    result = (left.kin ? 1 : 0) - (right.kin ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.kio ? 1 : 0) - (right.kio ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.kip ? 1 : 0) - (right.kip ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.kiq ? 1 : 0) - (right.kiq ? 1 : 0);
    if (result != 0)
      return result;

    // kir is an optional ServerFeatures; F# generic comparison treats None as less than Some.
    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<ServerFeatures>>(LanguagePrimitives.GenericComparer, left.kir, right.kir);
  }
  /// <summary>
  /// Same ordering, but the caller's comparer is used for kir so nested comparison follows it.
  /// </summary>
  internal static int CompareLicenseFeatureSetsWithComparer(IComparer comparer, LicenseFeatures left, LicenseFeatures right, Unit unit)
  {
    int result;
    result = (left.kin ? 1 : 0) - (right.kin ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.kio ? 1 : 0) - (right.kio ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.kip ? 1 : 0) - (right.kip ? 1 : 0);
    if (result != 0)
      return result;

    result = (left.kiq ? 1 : 0) - (right.kiq ? 1 : 0);
    if (result != 0)
      return result;

    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<ServerFeatures>>(comparer, left.kir, right.kir);
  }
  internal static int HashLicenseFeatureSet(IEqualityComparer comparer, LicenseFeatures features, Unit unit)
  {
    int hash;
    hash = 0;
    // kir is hashed first through the supplied comparer, then the flags from kiq down to kik.
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ServerFeatures>>(comparer, features.kir) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.kiq ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.kip ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.kio ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.kin ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.kim ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.kil ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + ((features.kik ? 1 : 0) + ((hash << 6) + (hash >> 2)));
    return hash;
  }
  /// <summary>
  /// A null right side is unequal; left is dereferenced without a check, so it must not be null.
  /// </summary>
  internal static bool EqualLicenseFeatureSets(LicenseFeatures left, LicenseFeatures right, IEqualityComparer comparer, Unit unit)
  {
    if (right == null)
      return false;

    // All seven flags must match before kir is compared through the comparer.
    if (left.kik == right.kik && left.kil == right.kil && left.kim == right.kim && left.kin == right.kin && left.kio == right.kio && left.kip == right.kip && left.kiq == right.kiq)
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ServerFeatures>>(comparer, left.kir, right.kir);
    else
      return false;
  }
}
