/*
 * Holds one query within a querybook, with its SQL text, display fields and an OrderIndex value;
 * only Prompt is declared nullable.
 */
using System;

namespace Morph.Server.BusinessLogic.Querybooks;

public class QuerybookQuery
{
    public Guid QueryId { get; set; }

    public string Name { get; set; }

    public int OrderIndex { get; set; }

    public string SqlText { get; set; }

    public bool AutoRun { get; set; }

    public string Description { get; set; }

    public string? Prompt { get; set; }

    public string SelectedTable { get;set; }

    public string SearchLookup { get; set; }
}
