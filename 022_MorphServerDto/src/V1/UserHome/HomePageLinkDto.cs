/*
 * A home page link made of optional display text and an optional URL.
 */
namespace Morph.Server.Dto.V1.UserHome;

public class HomePageLinkDto
{
    public string? Text { get; set; }

    public string? Url { get; set; }
}
