/*
 * Wraps a list of user logins in a Values array.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.UserLogins;
public class UserLoginsListDto
{
    public UserLoginsListItemDto[] Values { get; set; }    
}
