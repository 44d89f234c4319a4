namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// The account the server process runs under.
    /// </summary>
    public interface IServiceAccountResolver
    {
        string ServiceAccountName { get; }
    }
}
