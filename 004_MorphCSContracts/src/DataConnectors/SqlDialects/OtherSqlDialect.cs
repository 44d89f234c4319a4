using Morph.CSContracts.Attributes;
using System.Collections.Generic;

namespace Morph.CSContracts.DataConnectors.SqlDialects
{
    /// <summary>
    /// SQL dialect of a database management system that is not listed here.
    /// </summary>
    [DisplayName("Other SQL")]
    public class OtherSqlDialect : GenericSqlDialect
    {
        /// <summary>
        /// Constructor of the SQL dialect of a database management system that is not listed here.
        /// </summary>
        public OtherSqlDialect() : base()
        {
            // No schema is treated as a system schema, so nothing is filtered out.
            SystemSchemas = new HashSet<string>();
        }
    }
}
