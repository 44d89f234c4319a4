/*
 * Orders, hashes and compares FetchedMessage records field by field through the F# generic
 * comparison, hash and equality helpers. The full comparison order is Id, From, Subject, Date, To,
 * Cc, Body, Folder, Size. The null-checking entry points compare the first four fields and then
 * call a Compare overload that finishes with the last five, so a new field needs a place in one of
 * the two halves. Overloads that take an IComparer or IEqualityComparer pass it to every field
 * comparison; the others use LanguagePrimitives.GenericComparer or the ER equality helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.Engine.Email;

internal static class RecordComparer {
  /// <summary>
  /// Compares only the tail of the order: To, Cc, Body, Folder, Size. CompareOrNull calls it once
  /// Id, From, Subject and Date tie. Both arguments are dereferenced, so neither may be null, and
  /// unit is never read.
  /// </summary>
  internal static int Compare(FetchedMessage left, FetchedMessage right, Unit unit) {
    
        // A nonzero result is returned as it is, not normalised to -1 or 1. For example, To "a"
        // against To "b" gives a negative value, and Cc is never read. Only a tie moves on to the
        // next field.
        int toResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, left.To, right.To);
    if (toResult < 0) {
      return toResult;
    }
    if (toResult > 0) {
      return toResult;
    }
    
        int ccResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, left.Cc, right.Cc);
    if (ccResult < 0) {
      return ccResult;
    }
    if (ccResult > 0) {
      return ccResult;
    }
    
        int bodyResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, left.Body, right.Body);
    if (bodyResult < 0) {
      return bodyResult;
    }
    if (bodyResult > 0) {
      return bodyResult;
    }
    
        int folderResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, left.Folder, right.Folder);
    if (folderResult < 0) {
      return folderResult;
    }
    if (folderResult > 0) {
      return folderResult;
    }
    // Size is the last key, so its result, 0 included, is the answer; reached from CompareOrNull,
    // 0 here means all nine fields tie.
    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<decimal>>(LanguagePrimitives.GenericComparer, left.Size, right.Size);
  }

  /// <summary>
  /// Full ordering with GenericComparer. A null right gives 1, so any message sorts after null;
  /// left is dereferenced without a check.
  /// </summary>
  internal static int CompareOrNull(FetchedMessage left, FetchedMessage right, Unit unit) {
    if (right != null) {
      
        int idResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, left.Id, right.Id);
      if (idResult < 0) {
        return idResult;
      }
      if (idResult > 0) {
        return idResult;
      }
      
        int fromResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, left.From, right.From);
      if (fromResult < 0) {
        return fromResult;
      }
      if (fromResult > 0) {
        return fromResult;
      }
      
        int subjectResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, left.Subject, right.Subject);
      if (subjectResult < 0) {
        return subjectResult;
      }
      if (subjectResult > 0) {
        return subjectResult;
      }
      
        int dateResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<DateTime>>(LanguagePrimitives.GenericComparer, left.Date, right.Date);
      if (dateResult < 0) {
        return dateResult;
      }
      if (dateResult > 0) {
        return dateResult;
      }
      // Id, From, Subject and Date all tie, so the remaining five fields decide; the callee never
      // reads its unit argument, and null is passed.
      return RecordComparer.Compare(left, right, (Unit) null);
    }
    return 1;
  }

  /// <summary>
  /// Same tail comparison as the Compare above, but the caller's comparer is passed to each field
  /// comparison in place of GenericComparer.
  /// </summary>
  internal static int Compare(IComparer comparer, FetchedMessage left, FetchedMessage right, Unit unit) {
    
        int toResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comparer, left.To, right.To);
    if (toResult < 0) {
      return toResult;
    }
    if (toResult > 0) {
      return toResult;
    }
    
        int ccResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comparer, left.Cc, right.Cc);
    if (ccResult < 0) {
      return ccResult;
    }
    if (ccResult > 0) {
      return ccResult;
    }
    
        int bodyResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comparer, left.Body, right.Body);
    if (bodyResult < 0) {
      return bodyResult;
    }
    if (bodyResult > 0) {
      return bodyResult;
    }
    
        int folderResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comparer, left.Folder, right.Folder);
    if (folderResult < 0) {
      return folderResult;
    }
    if (folderResult > 0) {
      return folderResult;
    }
    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<decimal>>(comparer, left.Size, right.Size);
  }

  /// <summary>
  /// Full ordering with a caller-supplied comparer. The null test is made on that, cast to
  /// FetchedMessage, while the field comparisons read left and right. A null that returns 1 before
  /// any field is read.
  /// </summary>
  internal static int Compare(IComparer comparer, FetchedMessage left, object that, FetchedMessage right, Unit unit) {
    if ((FetchedMessage) that != null) {
      
        int idResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comparer, left.Id, right.Id);
      if (idResult < 0) {
        return idResult;
      }
      if (idResult > 0) {
        return idResult;
      }
      
        int fromResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comparer, left.From, right.From);
      if (fromResult < 0) {
        return fromResult;
      }
      if (fromResult > 0) {
        return fromResult;
      }
      
        int subjectResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comparer, left.Subject, right.Subject);
      if (subjectResult < 0) {
        return subjectResult;
      }
      if (subjectResult > 0) {
        return subjectResult;
      }
      
        int dateResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<DateTime>>(comparer, left.Date, right.Date);
      if (dateResult < 0) {
        return dateResult;
      }
      if (dateResult > 0) {
        return dateResult;
      }
      // The head fields tie, so the same comparer carries on into the To to Size tail.
      return RecordComparer.Compare(comparer, left, right, (Unit) null);
    }
    return 1;
  }

  /// <summary>
  /// Folds the field hashes in the reverse of the comparison order, Size first and Id last. Each
  /// step mixes the running value by two shifts, adds the next field hash, then adds the fixed
  /// constant. Every field is hashed through the supplied comparer.
  /// </summary>
  internal static int ComputeHash(IEqualityComparer comparer, FetchedMessage message, Unit unit) {
    
        int hash = 0;
    // Trace: hash starts at 0, so both shifts give 0, and this step yields -1640531527 plus the
    // hash of Size; a Size hash of 10 would give -1640531517. Later steps add (hash << 6) + (hash
    // >> 2) of the running value. hash >> 2 is an arithmetic shift that keeps the sign, and the
    // sums wrap on overflow in C#'s default unchecked context.
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<decimal>>(comparer, message.Size) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comparer, message.Folder) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comparer, message.Body) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comparer, message.Cc) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comparer, message.To) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<DateTime>>(comparer, message.Date) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comparer, message.Subject) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comparer, message.From) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comparer, message.Id) + ((hash << 6) + (hash >> 2)));
    return hash;
  }

  /// <summary>
  /// Equality through a supplied comparer over From, Subject, Date, To, Cc, Body, Folder and Size,
  /// stopping at the first mismatch. Id is not among the fields it reads, and neither argument is
  /// checked for null.
  /// </summary>
  internal static bool IsEqual(FetchedMessage left, FetchedMessage right, IEqualityComparer comparer, Unit unit) {
    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comparer, left.From, right.From)) {
      if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comparer, left.Subject, right.Subject)) {
        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<DateTime>>(comparer, left.Date, right.Date)) {
          if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comparer, left.To, right.To)) {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comparer, left.Cc, right.Cc)) {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comparer, left.Body, right.Body)) {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comparer, left.Folder, right.Folder)) {
                  // The seven earlier fields all matched, so Size alone settles the result.
                  return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<decimal>>(comparer, left.Size, right.Size);
                } else {
                  return false;
                }
              } else {
                return false;
              }
            } else {
              return false;
            }
          } else {
            return false;
          }
        } else {
          return false;
        }
      } else {
        return false;
      }
    } else {
      return false;
    }
  }

  /// <summary>
  /// Equality over all nine fields in comparison order, using the ER equality helper with no
  /// comparer argument. A null right gives false, while a null left would be dereferenced and
  /// throw.
  /// </summary>
  internal static bool AreEqual(FetchedMessage left, FetchedMessage right, Unit unit) {
    if (right != null) {
      if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(left.Id, right.Id)) {
        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(left.From, right.From)) {
          if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(left.Subject, right.Subject)) {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<DateTime>>(left.Date, right.Date)) {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(left.To, right.To)) {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(left.Cc, right.Cc)) {
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(left.Body, right.Body)) {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(left.Folder, right.Folder)) {
                      // Reached only when Id through Folder all match; Size equality is the final
                      // answer.
                      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<decimal>>(left.Size, right.Size);
                    } else {
                      return false;
                    }
                  } else {
                    return false;
                  }
                } else {
                  return false;
                }
              } else {
                return false;
              }
            } else {
              return false;
            }
          } else {
            return false;
          }
        } else {
          return false;
        }
      } else {
        return false;
      }
    } else {
      return false;
    }
  }
}
