namespace Morph.Server.Dto.V1.IdentityManagement.UsersDashboard;

/// <summary>
/// The column the users dashboard is sorted by (the orderBy query value).
/// </summary>
public enum UsersDashboardOrderByDto
{
    UserName,
    FullName,
    Email,
    LastSignin,
    UserAccountState
}
