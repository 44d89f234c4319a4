/*
 * User directory matches, with HasMore flagging that further matches exist.
 */
namespace Morph.Server.Dto.V1.UsersDirectory;

public class UsersDirectorySearchResponseDto
{
    public UsersDirectorySearchResultItemDto[] Values { get; set; } = null!;

    public bool HasMore { get; set; }

}
