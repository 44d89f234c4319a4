/*
 * Warning messages reported for the named space.
 */
namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceWarningDto
    {
        public string[] WarningMessages { get; set; }
        public string SpaceName { get; set; }
    }
}
