/*
 * Base for board sections; each new instance gets a fresh random Id.
 */
namespace Morph.CSContracts.Boards;

public abstract class BoardSection {
    public Guid? Id { get; set; } = Guid.NewGuid();
    public string DisplayName { get; set; } = string.Empty;
    public bool HideTitle { get; set; }
}
