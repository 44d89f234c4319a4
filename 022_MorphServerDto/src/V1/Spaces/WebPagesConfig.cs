/*
 * Configures a space's web pages, either disabled or custom HTML from a root folder.
 */
namespace Morph.Server.Dto.V1.Spaces;

public enum WebPagesModeDto
{
    Disabled,
    CustomHtml
}

public class WebPagesConfigDto
{
    public WebPagesModeDto WebPagesMode { get; set; }

    /// <summary>
    /// Defaults to empty, not null.
    /// </summary>
    public string RootFolder { get; set; } = "";
}
