/*
 * Describes, in one Build override, how a SqlDataConnector relates to a
 * UsernamePasswordCredentialCapsule. It sets schema version 1 and the username/password UI
 * profile, marks connection fields as base, and names the authentication shape. It then pairs the
 * connector's UserName and Password with the matching capsule properties.
 */
using System.Linq.Expressions;
using Morph.CSContracts.DataConnectors.Capsules;

namespace Morph.CSContracts.DataConnectors.DatabaseConnectors
{
    public sealed class SqlCapsuleRouter : DeclarativeCapsuleRouter<SqlDataConnector, UsernamePasswordCredentialCapsule>
    {
        protected override void Build(RouteBuilder<SqlDataConnector, UsernamePasswordCredentialCapsule> b)
        {
            b.SchemaVersion(1);
            b.UiProfile(KnownUiProfiles.UsernamePassword);
            // The lambda compares GlobalSharedAccount with true, so only that exact value triggers
            // the rule.
            b.ForbidPerUserWhen(cs => cs.GlobalSharedAccount == true);
            b.Base(cs => cs.ServerName);
            b.Base(cs => cs.DatabaseName);
            b.Base(cs => cs.CustomProperties);
            b.Base(cs => cs.Schemas);
            b.Base(cs => cs.FilterSchemas);
            b.Base(cs => cs.FilterSchemasMode);
            b.Base(cs => cs.SelectTimeout);
            b.Base(cs => cs.CommandTimeout);
            b.Base(cs => cs.ExportTimeout);
            b.SharedAuthShape(cs => cs.AuthenticationType);
            // Each CapsuleField links a connector property to a capsule property under one
            // profile; the string keys keep the two entries apart.
            b.CapsuleField(
                KnownUiProfiles.UsernamePassword,
                "username",
                cs => cs.UserName,
                capsule => capsule.UserName);
            b.CapsuleField(
                KnownUiProfiles.UsernamePassword,
                "password",
                cs => cs.Password,
                capsule => capsule.Password);
            b.NoCapsuleMutableState();
        }
    }
}
