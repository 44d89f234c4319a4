namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

/// <summary>
/// InProc is zero, so an omitted value selects it.
/// </summary>
public enum RunAsAccountTypeDto
{
    InProc = 0,
    Remote = 1
}
