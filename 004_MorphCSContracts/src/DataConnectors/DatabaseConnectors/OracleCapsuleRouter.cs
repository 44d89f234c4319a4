/*
 * Declares, in an overridden Build, how an OracleDataConnector maps to a
 * UsernamePasswordCredentialCapsule by calling the route builder b in sequence. Connection,
 * identifier, proxy, fetch, schema and timeout properties go to Base, and IntegratedSecurity and
 * UseProxyUser go to SharedAuthShape. The "username" and "password" capsule fields follow, and
 * NoCapsuleMutableState ends the sequence.
 */
namespace Morph.CSContracts.DataConnectors.DatabaseConnectors;


using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.DataConnectors.SqlDialectsType;


public sealed class OracleCapsuleRouter
    : DeclarativeCapsuleRouter<OracleDataConnector, UsernamePasswordCredentialCapsule>
{
    protected override void Build(RouteBuilder<OracleDataConnector, UsernamePasswordCredentialCapsule> b)
    {
        b.SchemaVersion("4");

        b.UiProfile(KnownUiProfiles.UsernamePassword);

        b.ForbidPerUserWhen(c => c.PerUserCredentials);

        // Public config

        b.Base(c => c.ConnectionType);

        b.Base(c => c.HostName);

        b.Base(c => c.Port);

        b.Base(c => c.IdentifierType);

        b.Base(c => c.DatabaseName);

        b.Base(c => c.Sid);

        b.Base(c => c.NetworkAlias);

        // ProxyUserName goes through Base, while the UseProxyUser flag goes through
        // SharedAuthShape below.
        b.Base(c => c.ProxyUserName);

        b.Base(c => c.FetchSize);

        b.Base(c => c.CustomProperties);

        b.Base(c => c.Schemas);

        b.Base(c => c.FilterSchemas);

        b.Base(c => c.FilterSchemasMode);

        b.Base(c => c.SelectTimeout);

        b.Base(c => c.CommandTimeout);

        b.Base(c => c.ExportTimeout);

        b.SharedAuthShape(c => c.IntegratedSecurity);

        b.SharedAuthShape(c => c.UseProxyUser);

        // Each CapsuleField pairs the UI profile set above, a string key, a connector selector and
        // a capsule selector.
        b.CapsuleField(
            KnownUiProfiles.UsernamePassword,
            "username",
            c => c.UserName,
            f => f.UserName);

        b.CapsuleField(
            KnownUiProfiles.UsernamePassword,
            "password",
            c => c.Password,
            f => f.Password);

        // No OpenID fields. No BrowserSession. No Microsoft fields.

        b.NoCapsuleMutableState();
    }
}
