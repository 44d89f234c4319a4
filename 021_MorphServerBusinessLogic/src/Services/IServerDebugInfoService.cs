namespace Morph.Server.BusinessLogic.Services
{
    public interface IServerDebugInfoService
    {
        bool TrySaveDebugInfoIntoFile();
        ServerDebugInfo GetDebugInfoFileContent();
        void LogLicenseChanged();
    }
}
