/*
 * Summary of a space: public flag, name, permissions, public folder and description, with non-null
 * defaults for the strings and the array.
 */
namespace Morph.Server.Dto.V1.Spaces
{
    public class SpaceStatusDto
    {
        public bool IsPublic { get; set; }
        public string SpaceName { get; set; } = string.Empty;
        public string[] UserPermissions { get; set; } = new string[] { };
        public string PublicFolder { get; set; } = string.Empty;
        public string SpaceDescription { get; set; } = string.Empty;
    }
}
