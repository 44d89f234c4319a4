using Morph.Server.Dto.V1.IdentityManagement;
using Morph.Server.Dto.V1.IdentityManagement.Users;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserAccounts;
using Xunit;

namespace Morph.Tests.Server;

// An account saved from the console keeps its text fields trimmed; a blank field is stored as none.
public class UserAccountDtoBuilderTests
{
    [Fact]
    public void Text_fields_are_trimmed_and_blank_ones_become_none()
    {
        var content = UserAccountDtoBuilder.ToContentData(new UserAccountUpdateRequestDto
        {
            UserName = "ann",
            FullName = "  Ann Lee ",
            Email = "",
            Notes = "   ",
            UserAccountState = UserAccountStateDto.Active
        });

        Assert.Equal("Ann Lee", content.FullName.Value);
        Assert.Null(content.Email);
        Assert.Null(content.Notes);
    }
}
