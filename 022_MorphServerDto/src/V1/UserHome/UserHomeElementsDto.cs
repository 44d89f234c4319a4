/*
 * Gathers a user home page's branding texts, image URLs and color, its links and its recently used
 * features, all optional.
 */
namespace Morph.Server.Dto.V1.UserHome;

public class UserHomeElementsDto
{
    public string? Name { get; set; }

    public string? Title { get; set; }

    public string? Description { get; set; }

    public string? LogoUrl { get; set; }

    public string? HeroUrl { get; set; }

    public string? BackgroundColor { get; set; }

    public HomePageLinkDto[]? Links { get; set; }

    public RecentlyUsedFeatureDto[]? RecentlyUsedFeatures { get; set; }
}
