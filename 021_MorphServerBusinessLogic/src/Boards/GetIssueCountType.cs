using System;

namespace Morph.Server.BusinessLogic.Boards;

/// <summary>
/// Which issues of a board are counted; the flags combine.
/// </summary>
[Flags]
public enum GetIssueCountType
{
    Active = 1,
    Archived = 2,
    Snoozed = 4
}
