/*
 * Declares, in an overridden Build, how an OdbcDataConnector maps to a
 * UsernamePasswordCredentialCapsule by calling the route builder b in sequence. The calls give a
 * schema version string, a UI profile and a per-user predicate, then a run of connector properties
 * passed to Base and AuthenticationType passed to SharedAuthShape. Two capsule fields keyed
 * "username" and "password" follow, and NoCapsuleMutableState ends the sequence.
 */
namespace Morph.CSContracts.DataConnectors.DatabaseConnectors;



using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.DataConnectors.SqlDialectsType;


public sealed class OdbcCapsuleRouter
    : DeclarativeCapsuleRouter<OdbcDataConnector, UsernamePasswordCredentialCapsule>
{
    protected override void Build(RouteBuilder<OdbcDataConnector, UsernamePasswordCredentialCapsule> b)
    {
        b.SchemaVersion("4");

        b.UiProfile(KnownUiProfiles.UsernamePassword);

        // The lambda is handed to b and not run here; it reads PerUserCredentials from the
        // connector it is given.
        b.ForbidPerUserWhen(c => c.PerUserCredentials);

        // Public config

        b.Base(c => c.DataSourceType);

        b.Base(c => c.DataSourceName);

        b.Base(c => c.SqlDialectType);

        b.Base(c => c.DatabaseName);

        b.Base(c => c.CustomProperties);

        b.Base(c => c.Schemas);

        b.Base(c => c.FilterSchemas);

        b.Base(c => c.FilterSchemasMode);

        b.Base(c => c.SelectTimeout);

        b.Base(c => c.CommandTimeout);

        b.Base(c => c.ExportTimeout);

        b.SharedAuthShape(c => c.AuthenticationType);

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
