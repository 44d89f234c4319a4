/*
 * Holds one batch of matching issues and whether more matches follow.
 */
using Morph.Server.BusinessLogic.Boards.Issues;

namespace Morph.Server.BusinessLogic.Services;

public class SearchIssueResult
{
    public List<IssueEntity> Issues { get; set; } = new();

    public bool HasMore { get; set; }
}
