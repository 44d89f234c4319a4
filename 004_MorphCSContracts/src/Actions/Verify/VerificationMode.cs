/*
 * Selects which kind of verification an action runs: general, text values, numbers, dates, value
 * content, column names or custom rules. The members are numbered 0 to 6 without gaps.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Actions.Verify
{
    public enum VerificationMode
    {
        [Description("General verification")]
        GeneralVerification = 0,
        [Description("Verify text values")]
        VerifyTextValues = 1,
        [Description("Verify numbers")]
        VerifyNumbers = 2,
        [Description("Verify dates")]
        VerifyDates = 3,
        [Description("Verify value content")]
        VerifyValueContent = 4,
        [Description("Verify column names")]
        VerifyColumnNames = 5,
        [Description("Custom rules")]
        CustomRules = 6
    }
}
