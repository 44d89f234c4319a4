/*
 * Hashing and equality for the five-case sign-in handler result union, keyed on the case tag. Each
 * hash seeds the accumulator with the tag and mixes in the case's single payload once. Equality
 * requires equal tags and then compares that payload: strings through string.Equals, and the
 * exception and other payloads through the supplied comparer.
 */
using System.Collections;
using Microsoft.FSharp.Core;

namespace App.Connectors {

  internal static class UserSignInResultOps {

    /// <summary>
    /// Tags 0 to 4 add 0, 64, 128, 192 and 257 to the payload hash before the constant is added.
    /// Example: NotLicensed with a null message gives -1640531527 + (0 + 0) = -1640531527.
    /// </summary>
    internal static int HashUserSignInResult(IEqualityComparer comp, Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult @this, Unit unitVar) {
      int num = 0;
      switch (@this.Tag) {
        case 0: { // Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.NotLicensed
          var x = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.NotLicensed)@this;
          num = 0;
          // A null string adds 0; a non-null one uses string.GetHashCode, which ignores comp.
          return -1640531527 + ((x._message == null ? 0 : x._message.GetHashCode()) + ((num << 6) + (num >> 2)));
        }
        case 1: { // Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Reject
          var x = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Reject)@this;
          num = 1;
          return -1640531527 + ((x._userVisibleReason == null ? 0 : x._userVisibleReason.GetHashCode()) + ((num << 6) + (num >> 2)));
        }
        case 2: { // Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Failure
          var x = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Failure)@this;
          num = 2;
          // The exception goes through F#'s generic hash with comp, unlike the Approve cases,
          // which call the payload's own GetHashCode(comp).
          return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Exception>(comp, x.item) + ((num << 6) + (num >> 2)));
        }
        case 3: { // Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Approve
          var x = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Approve)@this;
          num = 3;
          return -1640531527 + (x.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }
        case 4: { // Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.ApproveButNoUserAccount
          var x = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.ApproveButNoUserAccount)@this;
          num = 4;
          return -1640531527 + (x.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }
        default:
          // A tag outside 0–4 hashes to the raw tag value itself.
          return @this._tag;
      }
    }

    internal static bool AreUserSignInResultsEqual(Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult @this, Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult obj, IEqualityComparer comp, Unit unitVar) {
      if (obj != null) {
        int num = @this._tag;
        int num2 = obj._tag;
        if (num == num2) {
          switch (@this.Tag) {
            case 0: { // Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.NotLicensed
              var x = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.NotLicensed)@this;
              var y = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.NotLicensed)obj;
              // Static string.Equals is ordinal and treats two nulls as equal.
              return string.Equals(x._message, y._message);
            }
            case 1: { // Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Reject
              var x = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Reject)@this;
              var y = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Reject)obj;
              return string.Equals(x._userVisibleReason, y._userVisibleReason);
            }
            case 2: { // Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Failure
              var x = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Failure)@this;
              var y = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Failure)obj;
              // Uses the same F# generic helper family, with the same comp, as the Failure hash.
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Exception>(comp, x.item, y.item);
            }
            case 3: { // Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Approve
              var x = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Approve)@this;
              var y = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.Approve)obj;
              return x.item.Equals(y.item, comp);
            }
            case 4: { // Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.ApproveButNoUserAccount
              var x = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.ApproveButNoUserAccount)@this;
              var y = (Morph.Server.FSLogic.Models.UserSignIn.UserSignInHandlerResult.ApproveButNoUserAccount)obj;
              return x.item.Equals(y.item, comp);
            }
          }
          // Reached only for a shared tag outside 0–4; such values count as equal without any
          // payload check.
          return true;
        }
        return false;
      }
      return false;
    }
  }
}
