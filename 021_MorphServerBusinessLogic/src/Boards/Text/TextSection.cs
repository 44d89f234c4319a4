namespace Morph.Server.BusinessLogic.Boards.Text;

/// <summary>
/// Represents a <see cref="BoardSection"/> that hosts a <see cref="TextSectionItem"/>.
/// </summary>
public class TextSection : BoardSection
{
    /// <summary>
    /// The actual formatted or naked (raw) text content.
    /// </summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// If the ContentFormat is <see cref="TextSectionContentFormat.Html"/>, then this string will
    /// include HTML.
    /// </summary>
    public TextSectionContentFormat ContentFormat { get; set; }

    /// <summary>
    /// Height of the section. If null or less than or equal to zero, the height is
    /// automatically set based on the Content.
    /// </summary>
    public double? Height { get; set; } = null;

    /// <summary>
    /// Represents the unit of height.
    /// </summary>
    public TextSectionHeightUnit HeightUnit { get; set; }
}
