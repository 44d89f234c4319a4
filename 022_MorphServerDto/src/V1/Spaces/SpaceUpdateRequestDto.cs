/*
 * Request to update a space: a description of up to 100 characters, a required non-empty run-as
 * token, and optional feature settings.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
	public sealed class SpaceUpdateRequestDto
	{
		[MaxLength(100, ErrorMessage = "Maximum 100 characters.")]
		public string Description { get; set; } = string.Empty;
		[Required, MinLength(1)]
		public string RunAsAccountStringToken { get; set; }

		public SpaceFeaturesConfigurationDto FeaturesConfiguration { get; set; }
	}
}
