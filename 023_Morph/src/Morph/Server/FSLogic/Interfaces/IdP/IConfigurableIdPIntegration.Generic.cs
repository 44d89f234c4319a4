namespace Morph.Server.FSLogic.Interfaces.IdP;

public interface IConfigurableIdPIntegration<TCredentials> : IConfigurableIdPIntegration
    where TCredentials : class, IConfigurableCredentials
{
    new TCredentials Credentials { get; }
}
