namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Tells what the agent's account may do with a file or a folder; the write and delete checks
    /// are made only when asked.
    /// </summary>
    public interface IAccessAuditService
    {
        AccessAuditResult AuditFileAccess(string fullPath, bool checkWrite);

        AccessAuditResult AuditDirectoryAccess(string fullPath, bool checkWrite);
    }
}
