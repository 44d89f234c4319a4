/*
 * Holds one querybook: its identity, connector, type, audit fields and its list of queries.
 * Queries starts as an empty list, so a new instance never has it null, and QueryCount is a
 * separate stored value rather than one computed from Queries.
 */
using System;
using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Querybooks
{
    
    public class Querybook
    {
        
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ConnectorName { get; set; }
               
        public QuerybookType Type { get; set; }

        public string Description { get; set; }

        public DateTime? CreatedUTC { get; set; }
        
        public DateTime? UpdatedUTC { get; set; }
        
        public string CreatedBy { get; set; }

        public string LastEditedBy { get; set; }

        public string SearchLookup { get; set; }

        public List<QuerybookQuery> Queries { get; set; } = new();

        public int QueryCount { get; set; }
    }
}
