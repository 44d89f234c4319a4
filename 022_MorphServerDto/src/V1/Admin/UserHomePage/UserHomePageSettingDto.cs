/*
 * Settings for the user home page, with data-annotation limits. Name and Title must be 1 to 100
 * characters and Description 1 to 10000. The background color must match a hex pattern, and at
 * most 50 links are allowed.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.UserHomePage
{
    public class UserHomePageSettingDto
    {
        [Required]
        [MaxLength(100)]
        [MinLength(1)]
        public string Name { get; set; }

        [Required]
        [MaxLength(100)]
        [MinLength(1)]
        public string Title { get; set; }

        [Required]
        [MaxLength(10000)]
        [MinLength(1)]
        public string Description { get; set; }

        /// <summary>
        /// Accepts an empty value or # followed by 3 or 6 hex digits. "#fff" and "#1a2B3c" pass;
        /// "fff" and "#ffff" fail. The attribute treats null as valid.
        /// </summary>
        [RegularExpression("^(#(?:[0-9a-fA-F]{3}|[0-9a-fA-F]{6}))?$")]
        public string BackgroundColor { get; set; }

        /// <summary>
        /// On a list, MaxLength limits the number of items, not the length of any text.
        /// </summary>
        [MaxLength(50)]
        public List<HomePageLinkDto> Links { get; set; }

        public string LogoUrl { get; set; }

        public string HeroUrl { get; set; }
    }
}
