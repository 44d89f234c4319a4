/*
 * Search sort keys start at 1, so a default zero matches no member.
 */
namespace Morph.Server.Dto.V1.UsersDirectory 
{
    public enum UsersDirectorySearchOrderByDto
    {
        UserName = 1,
        FullName = 2,
        Email = 3
    }
}
