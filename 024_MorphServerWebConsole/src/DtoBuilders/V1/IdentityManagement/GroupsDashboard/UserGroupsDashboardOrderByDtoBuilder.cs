/*
 * Translates the dashboard sort choice from its DTO to the repository request value.
 */
using System;
using Morph.Server.Dto.V1.IdentityManagement.GroupsDashboard;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.GroupsDashboard;

public static class UserGroupsDashboardOrderByDtoBuilder
{
  public static UserGroupsDashboardOrderBy ToModel(
    UserGroupsDashboardOrderByDto dto)
  {
    // DisplayName sorts by GroupName and GroupId by UserGroupId. Any other value, such as an
    // integer cast outside the enum, throws NotSupportedException.
    switch (dto)
    {
      case UserGroupsDashboardOrderByDto.DisplayName:
        return UserGroupsDashboardOrderBy.GroupName;
      case UserGroupsDashboardOrderByDto.GroupId:
        return UserGroupsDashboardOrderBy.UserGroupId;
      default:
        throw new NotSupportedException();
    }
  }
}
