namespace Morph.Server.BusinessLogic.Services
{
    public interface IServerTimeProvider
    {
        string GetServerTimeISO8601();
        string GetServerTimezoneName();
        int GetServerUtcOffset();
    }
}
