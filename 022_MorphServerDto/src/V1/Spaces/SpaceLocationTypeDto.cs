/*
 * Where a space is stored; NetworkDrive is an alias of MappedDrive.
 */
namespace Morph.Server.Dto.V1.Spaces
{
    public enum SpaceLocationTypeDto
    {
        PublicFolder = 0,
        LocalDrive = 1,
        MappedDrive = 2,
        NetworkDrive = MappedDrive
    }
}
