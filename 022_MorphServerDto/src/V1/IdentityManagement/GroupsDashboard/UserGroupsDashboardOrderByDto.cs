namespace Morph.Server.Dto.V1.IdentityManagement.GroupsDashboard;

/// <summary>
/// The column the groups dashboard is sorted by (the orderBy query value).
/// </summary>
public enum UserGroupsDashboardOrderByDto
{
    DisplayName,
    GroupId
}
