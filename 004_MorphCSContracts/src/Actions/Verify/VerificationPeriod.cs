/*
 * Time unit for verification periods; the singular member names carry plural Description labels,
 * so Day reads as "days".
 */
using System.ComponentModel;

namespace Morph.CSContracts.Actions.Verify
{
    public enum VerificationPeriod
    {
        [Description("days")]
        Day = 0,
        [Description("weeks")]
        Week = 1,
        [Description("months")]
        Month = 2,
        [Description("years")]
        Year = 3

    }
}
