namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

/// <summary>
/// InProc is zero, so an omitted value selects it.
/// </summary>
public enum RunAsAccountTypeDto
{
    InProc = 0,
    Remote = 1,
    /// <summary>The default (server-wide) account, whose worker runs in process: InProc under the builder's name.</summary>
    Global = InProc,
    /// <summary>An account of its own, whose worker runs apart: Remote under the builder's name.</summary>
    Custom = Remote
}
