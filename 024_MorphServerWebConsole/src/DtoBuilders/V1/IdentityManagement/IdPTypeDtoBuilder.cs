/*
 * Translates the model's identity provider type into the DTO enumeration through a chain of flag
 * checks. The definition builder and the sign-in provider builder both use it.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement
{
    using Morph.Server.Dto.V1.IdentityManagement;
    using Morph.Server.FSLogic.Models;

    public static class IdPTypeDtoBuilder
    {
        public static IdPTypeDto ToIdPTypeDto(this IdPType definitionIdPType)
        {
            // The checks run in order and the first true flag decides the result; a type that
            // matches none of them falls through to Unknown.
            IdPType t = definitionIdPType;
            if (t.IsUnknown) return IdPTypeDto.Unknown;
            if (t.IsAnonymous) return IdPTypeDto.Anonymous;
            if (t.IsLegacySpacePwd) return IdPTypeDto.LegacySpacePwd;
            if (t.IsADSeamless) return IdPTypeDto.ADSeamless;
            if (t.IsEntra) return IdPTypeDto.Entra;
            if (t.IsOpenId) return IdPTypeDto.OpenId;
            if (t.IsRescueLogin) return IdPTypeDto.RescueLogin;
            if (t.IsIntIdPPwd) return IdPTypeDto.IntIdPPwd;
            if (t.IsAdministratorDebug) return IdPTypeDto.OpenId;

            return IdPTypeDto.Unknown;
        }
    }
}
