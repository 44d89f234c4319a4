/*
 * Holds one page of issues, with flags for whether earlier and later pages exist.
 */
using Morph.Server.BusinessLogic.Boards.Issues;

namespace Morph.Server.BusinessLogic.Services;

public class ListIssueResult
{
    public List<IssueEntity> Issues { get; set; } = new();
    public bool HasNext { get; set; }
    public bool HasPrevious { get; set; }
}
