/*
 * Array of space listing entries, which is empty rather than null by default.
 */
namespace Morph.Server.Dto.V1.Spaces
{
	public class SpacesEnumerationDto
	{
        public SpaceEnumerationItemDto[] Values { get; set; } = new SpaceEnumerationItemDto[0];
    }
}
