/*
 * Provides custom hashing and equality for the EmailTemplate union, whose seven cases each carry
 * one _model payload. GetHashCodeWithComparer and EqualsWithComparer dispatch on @this.Tag and
 * pass the payload to FSharp.Core HashCompare with a caller-supplied IEqualityComparer.
 * StructurallyEquals uses the equivalence-relation equality intrinsic with no comparer. Only
 * StructurallyEquals checks that both values share a case before casting; EqualsWithComparer casts
 * obj straight to the case of @this. The three functions hold no state and share no data, so they
 * can be called in any order.
 */
namespace App.Connectors
{
    using Microsoft.FSharp.Core;
    using Morph.Server.FSLogic.Models.EmailModels;
    using static Microsoft.FSharp.Core.LanguagePrimitives;

    internal static class EmailTemplateComparers
    {
        /// <summary>
        /// Mixes the case index into the payload hash as -1640531527 + h + ((tag &lt;&lt; 6) + (tag
        /// &gt;&gt; 2)), so equal payloads in different cases still produce different hashes. The
        /// case index comes from the constant assigned in each branch, not from reading Tag again.
        /// The sum is plain int arithmetic and can pass int.MaxValue; in an unchecked context it
        /// wraps instead of throwing.
        /// </summary>
        internal static int GetHashCodeWithComparer(System.Collections.IEqualityComparer comp, EmailTemplate @this, Unit unitVar)
        {
            // Each branch overwrites this seed with its own case index before mixing, so the
            // initial zero is never read.
            int num = 0;

            switch (@this.Tag)
            {
                case EmailTemplate.Tags.TaskFailed:
                {
                    EmailTemplate.TaskFailed taskFailed;
                    taskFailed = (EmailTemplate.TaskFailed)@this;

                    num = 0;
                    // With num = 0 both shifts yield 0, so the result is the constant plus the
                    // payload hash computed by comp.
                    num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, taskFailed._model) + ((num << 6) + (num >> 2)));

                    return num;
                }

                case EmailTemplate.Tags.TestMailOne:
                {
                    EmailTemplate.TestMailOne testMailOne;
                    testMailOne = (EmailTemplate.TestMailOne)@this;

                    num = 1;
                    // For index 1 the tag term is (1 << 6) + (1 >> 2) = 64 + 0 = 64, added on top
                    // of the constant and payload hash.
                    num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, testMailOne._model) + ((num << 6) + (num >> 2)));

                    return num;
                }

                case EmailTemplate.Tags.VerifyMailSettings:
                {
                    EmailTemplate.VerifyMailSettings verifyMailSettings;
                    verifyMailSettings = (EmailTemplate.VerifyMailSettings)@this;

                    num = 2;
                    num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, verifyMailSettings._model) + ((num << 6) + (num >> 2)));

                    return num;
                }

                case EmailTemplate.Tags.LicenseExpiring:
                {
                    EmailTemplate.LicenseExpiring licenseExpiring;
                    licenseExpiring = (EmailTemplate.LicenseExpiring)@this;

                    num = 3;
                    // For index 3 the tag term is 192 + 0 = 192; the right shift only contributes
                    // once the index reaches 4.
                    num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, licenseExpiring._model) + ((num << 6) + (num >> 2)));

                    return num;
                }

                case EmailTemplate.Tags.TaskTriggerFailed:
                {
                    EmailTemplate.TaskTriggerFailed taskTriggerFailed;
                    taskTriggerFailed = (EmailTemplate.TaskTriggerFailed)@this;

                    num = 4;
                    // For index 4 the tag term is (4 << 6) + (4 >> 2) = 256 + 1 = 257.
                    num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, taskTriggerFailed._model) + ((num << 6) + (num >> 2)));

                    return num;
                }

                case EmailTemplate.Tags.SignInByPasswordForSpaceBlocked:
                {
                    EmailTemplate.SignInByPasswordForSpaceBlocked signInBlocked;
                    signInBlocked = (EmailTemplate.SignInByPasswordForSpaceBlocked)@this;

                    num = 5;
                    num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, signInBlocked._model) + ((num << 6) + (num >> 2)));

                    return num;
                }

                // Every tag not matched above lands here and is cast to IssueAssigned, giving a
                // tag term of 384 + 1 = 385. A union case without its own branch would throw
                // InvalidCastException at this cast.
                default:
                {
                    EmailTemplate.IssueAssigned issueAssigned;
                    issueAssigned = (EmailTemplate.IssueAssigned)@this;

                    num = 6;
                    num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, issueAssigned._model) + ((num << 6) + (num >> 2)));

                    return num;
                }
            }
        }

        internal static bool EqualsWithComparer(EmailTemplate @this, EmailTemplate obj, System.Collections.IEqualityComparer comp, Unit unitVar)
        {
            switch (@this.Tag)
            {
                case EmailTemplate.Tags.TaskFailed:
                {
                    EmailTemplate.TaskFailed thisCase;
                    thisCase = (EmailTemplate.TaskFailed)@this;

                    EmailTemplate.TaskFailed objCase;
                    objCase = (EmailTemplate.TaskFailed)obj;

                    // Using the same comp here and in GetHashCodeWithComparer keeps the rule that
                    // values equal under comp also produce equal hashes.
                    return HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisCase._model, objCase._model);
                }

                case EmailTemplate.Tags.TestMailOne:
                {
                    EmailTemplate.TestMailOne thisCase;
                    thisCase = (EmailTemplate.TestMailOne)@this;

                    EmailTemplate.TestMailOne objCase;
                    objCase = (EmailTemplate.TestMailOne)obj;

                    return HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisCase._model, objCase._model);
                }

                case EmailTemplate.Tags.VerifyMailSettings:
                {
                    EmailTemplate.VerifyMailSettings thisCase;
                    thisCase = (EmailTemplate.VerifyMailSettings)@this;

                    EmailTemplate.VerifyMailSettings objCase;
                    objCase = (EmailTemplate.VerifyMailSettings)obj;

                    return HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisCase._model, objCase._model);
                }

                case EmailTemplate.Tags.LicenseExpiring:
                {
                    EmailTemplate.LicenseExpiring thisCase;
                    thisCase = (EmailTemplate.LicenseExpiring)@this;

                    EmailTemplate.LicenseExpiring objCase;
                    objCase = (EmailTemplate.LicenseExpiring)obj;

                    return HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisCase._model, objCase._model);
                }

                case EmailTemplate.Tags.TaskTriggerFailed:
                {
                    EmailTemplate.TaskTriggerFailed thisCase;
                    thisCase = (EmailTemplate.TaskTriggerFailed)@this;

                    EmailTemplate.TaskTriggerFailed objCase;
                    objCase = (EmailTemplate.TaskTriggerFailed)obj;

                    return HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisCase._model, objCase._model);
                }

                case EmailTemplate.Tags.SignInByPasswordForSpaceBlocked:
                {
                    EmailTemplate.SignInByPasswordForSpaceBlocked thisCase;
                    thisCase = (EmailTemplate.SignInByPasswordForSpaceBlocked)@this;

                    EmailTemplate.SignInByPasswordForSpaceBlocked objCase;
                    objCase = (EmailTemplate.SignInByPasswordForSpaceBlocked)obj;

                    return HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisCase._model, objCase._model);
                }

                // Like the hash default, this branch assumes that any remaining tag is
                // IssueAssigned.
                default:
                {
                    EmailTemplate.IssueAssigned thisCase;
                    thisCase = (EmailTemplate.IssueAssigned)@this;

                    EmailTemplate.IssueAssigned objCase;
                    objCase = (EmailTemplate.IssueAssigned)obj;

                    return HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisCase._model, objCase._model);
                }
            }
        }

        /// <summary>
        /// Reads the raw _tag field of both values first and returns false on a mismatch, so values
        /// of different cases never reach a cast. Both arguments must be non-null, because obj._tag
        /// is read unconditionally.
        /// </summary>
        internal static bool StructurallyEquals(EmailTemplate @this, EmailTemplate obj, Unit unitVar)
        {
            int thisTag;
            thisTag = @this._tag;

            int objTag;
            objTag = obj._tag;

            if (thisTag == objTag)
            {
                // The casts below rely on the Tag property naming the same case as the _tag field
                // checked above.
                switch (@this.Tag)
                {
                    case EmailTemplate.Tags.TaskFailed:
                    {
                        EmailTemplate.TaskFailed thisCase;
                        thisCase = (EmailTemplate.TaskFailed)@this;

                        EmailTemplate.TaskFailed objCase;
                        objCase = (EmailTemplate.TaskFailed)obj;

                        // The ER intrinsic treats floating-point NaN as equal to itself, so
                        // payloads containing NaN compare equal here, unlike IEEE equality.
                        return HashCompare.GenericEqualityERIntrinsic(thisCase._model, objCase._model);
                    }

                    case EmailTemplate.Tags.TestMailOne:
                    {
                        EmailTemplate.TestMailOne thisCase;
                        thisCase = (EmailTemplate.TestMailOne)@this;

                        EmailTemplate.TestMailOne objCase;
                        objCase = (EmailTemplate.TestMailOne)obj;

                        return HashCompare.GenericEqualityERIntrinsic(thisCase._model, objCase._model);
                    }

                    case EmailTemplate.Tags.VerifyMailSettings:
                    {
                        EmailTemplate.VerifyMailSettings thisCase;
                        thisCase = (EmailTemplate.VerifyMailSettings)@this;

                        EmailTemplate.VerifyMailSettings objCase;
                        objCase = (EmailTemplate.VerifyMailSettings)obj;

                        return HashCompare.GenericEqualityERIntrinsic(thisCase._model, objCase._model);
                    }

                    case EmailTemplate.Tags.LicenseExpiring:
                    {
                        EmailTemplate.LicenseExpiring thisCase;
                        thisCase = (EmailTemplate.LicenseExpiring)@this;

                        EmailTemplate.LicenseExpiring objCase;
                        objCase = (EmailTemplate.LicenseExpiring)obj;

                        return HashCompare.GenericEqualityERIntrinsic(thisCase._model, objCase._model);
                    }

                    case EmailTemplate.Tags.TaskTriggerFailed:
                    {
                        EmailTemplate.TaskTriggerFailed thisCase;
                        thisCase = (EmailTemplate.TaskTriggerFailed)@this;

                        EmailTemplate.TaskTriggerFailed objCase;
                        objCase = (EmailTemplate.TaskTriggerFailed)obj;

                        return HashCompare.GenericEqualityERIntrinsic(thisCase._model, objCase._model);
                    }

                    case EmailTemplate.Tags.SignInByPasswordForSpaceBlocked:
                    {
                        EmailTemplate.SignInByPasswordForSpaceBlocked thisCase;
                        thisCase = (EmailTemplate.SignInByPasswordForSpaceBlocked)@this;

                        EmailTemplate.SignInByPasswordForSpaceBlocked objCase;
                        objCase = (EmailTemplate.SignInByPasswordForSpaceBlocked)obj;

                        return HashCompare.GenericEqualityERIntrinsic(thisCase._model, objCase._model);
                    }

                    default:
                    {
                        EmailTemplate.IssueAssigned thisCase;
                        thisCase = (EmailTemplate.IssueAssigned)@this;

                        EmailTemplate.IssueAssigned objCase;
                        objCase = (EmailTemplate.IssueAssigned)obj;

                        return HashCompare.GenericEqualityERIntrinsic(thisCase._model, objCase._model);
                    }
                }
            }

            // Reached only when the two case tags differ.
            return false;
        }
    }
}
