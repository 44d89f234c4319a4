/*
 * A generic SQL dialect shown as "Other SQL" that differs from its base only by having an empty
 * system-schema set.
 */
namespace Morph.CSContracts.Database.SqlDialects
{
    using System.Collections.Generic;
    using Morph.CSContracts.Attributes;

    [DisplayName("Other SQL")]
    public class OtherSqlDialect
        : Database.SqlDialects.GenericSqlDialect
    {
        public OtherSqlDialect()
        {
            SystemSchemas = new HashSet<string> { };
        }
    }
}
