/*
 * Reuses MySqlDialect unchanged except for date-time casts: truncation casts the expression to
 * DATETIME, and rounding casts it to DATETIME(0), with zero fractional-second digits.
 */
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Database.SqlDialects
{
    [DisplayName("MariaDb")]
    public class MariaDbDialect : MySqlDialect
    {
        public MariaDbDialect()
            : base()
        {
        }

        public override string CastDateTimeWithTruncation(string expression)
        {
            return "CAST(" + expression + " AS DATETIME)";
        }

        public override string CastDateTimeWithRounding(string expression)
        {
            return "CAST(" + expression + " AS DATETIME(0))";
        }
    }
}
