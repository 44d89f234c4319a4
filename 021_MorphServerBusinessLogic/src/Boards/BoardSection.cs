using System;
using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Boards;

/// <summary>
/// Represents a section of a board (sometimes it's referred to as a Stanchion). A Board's Content
/// is managed within BoardSections. Sections are grouped vertically and their contents (BoardSectionItems)
/// are arranged horizontally.
/// </summary>
public abstract class BoardSection
{
    /// <summary>
    /// If an entity is read from XML without an Id, it will get an artificial Guid.
    /// Until the board is written to the database, we must use this guid to refer to the xml element
    /// since it won't have an actual Id. BoardEntity.Id.ToString().
    /// </summary>
    public Guid? Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Text that is shown in the section title.
    /// (Comes from localized string file).
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Indicates that the hosting section should not display
    /// normal hosting section chrome (like a Title above the content).
    /// </summary>
    public bool HideTitle { get; set; }

    /// <summary>
    /// Items to arrange horizontally within the section. These are
    /// oftentimes referred to as buttons.
    /// </summary>
    public List<BoardSectionItem> Items { get; set; } = new List<BoardSectionItem>();
}
