/*
 * Group directory matches, with HasMore flagging that further matches exist.
 */
namespace Morph.Server.Dto.V1.UserGroupsDirectory;

public class UserGroupsDirectorySearchResponseDto
{
    public UserGroupsDirectorySearchResultItemDto[] Values { get; set; } = null!;
    public bool HasMore { get; set; }
    
}
