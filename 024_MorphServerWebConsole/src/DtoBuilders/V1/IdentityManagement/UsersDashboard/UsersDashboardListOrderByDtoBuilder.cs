/*
 * Converts the dashboard sort field chosen in the console to the repository's ordering enum. Any
 * DTO value without a case, including an undefined numeric value cast to the enum, throws
 * NotSupportedException.
 */
using Dtos = Morph.Server.Dto.V1.IdentityManagement.UsersDashboard;
using Model = Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UsersDashboard;

public static class UsersDashboardListOrderByDtoBuilder
{
    public static Model.UsersDashboardListOrderBy ToModel(Dtos.UsersDashboardOrderByDto dto)
    {
        return dto switch
        {
            Dtos.UsersDashboardOrderByDto.UserAccountState => Model.UsersDashboardListOrderBy.UserAccountState,
            Dtos.UsersDashboardOrderByDto.Email => Model.UsersDashboardListOrderBy.Email,
            Dtos.UsersDashboardOrderByDto.UserName => Model.UsersDashboardListOrderBy.UserName,
            Dtos.UsersDashboardOrderByDto.FullName => Model.UsersDashboardListOrderBy.FullName,
            Dtos.UsersDashboardOrderByDto.LastSignin => Model.UsersDashboardListOrderBy.LastSignin,
            _ => throw new NotSupportedException()
        };
    }
}
