using Morph.Server.Dto.V1.IdentityManagement;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement;
using Xunit;

namespace Morph.Tests.Server;

// The web console shows an account's state with a flag telling whether the stored row passed its
// signature check; a state read back from the console maps to the same account state.
public class UserAccountStateDtoBuilderTests
{
    [Fact]
    public void A_state_that_failed_its_signature_check_keeps_its_value_and_is_flagged()
    {
        var (dto, verified) = UserAccountStateDtoBuilder.ToDto(UserAccountValidatableState.NewIllegal(UserAccountState.Suspended));

        Assert.Equal(UserAccountStateDto.Suspended, dto);
        Assert.False(verified);
        Assert.Equal(UserAccountState.Suspended, UserAccountStateDtoBuilder.ToModel(dto));
    }
}
