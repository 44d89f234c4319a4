using System;
using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Boards;

/// <summary>
/// Represents the metadata and content stanchions required to
/// render a Board.
/// </summary>
public class BoardEntity
{
    /// <summary>
    /// A new Guid is assigned on construction. Deserializers and loaders must overwrite it to keep
    /// a stored board's identity.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// This is what we want everyone to see! (Comes from localized string file).
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Text used for searching boards.
    /// </summary>
    public string? SearchLookup { get; set; }

    /// <summary>
    /// Board Code.
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// Stanchions which are grouped rows of Item
    /// components on the Board Section.
    /// </summary>
    public List<BoardSection> Sections { get; set; } = new List<BoardSection>();

    /// <summary>
    /// Running serial counter for newly-created tasks on the board. Incremented
    /// whenever a task workflow is stamped onto this board. Journal-only.
    /// </summary>
    public int IssueCounter { get; set; }

    /// <summary>
    /// UTC timestamp of board creation. Hydrated from the database on the persistence
    /// path; journal edits and newly created boards leave this <c>null</c>.
    /// </summary>
    public DateTime? CreatedUTC { get; set; }

    /// <summary>
    /// UTC timestamp of the most recent update.
    /// </summary>
    public DateTime? UpdatedUTC { get; set; }

    /// <summary>
    /// Number of issue workflows currently stamped on this board in a non-completed state. Hydrated
    /// from the repository persistence path for fast filtering and sorting; <c>null</c> when the board
    /// was loaded without issue-count hydration (journal-only loads, freshly-created boards).
    /// </summary>
    public int? OpenIssueCount { get; set; }
}
