using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;

namespace Morph.CSContracts.DataConnectors.DatabaseConnectors
{
	// Reuses the shared UsernamePasswordCredentialCapsule.
	public sealed class RedshiftCapsuleRouter
		: DeclarativeCapsuleRouter<RedshiftDataConnector, UsernamePasswordCredentialCapsule>
	{
		public RedshiftCapsuleRouter() { }

		/// <summary>
		/// Same routes as the PostgreSQL router, but per-user credentials are never withheld here,
		/// since no ForbidPerUserWhen rule is set.
		/// </summary>
		protected override void Build(RouteBuilder<RedshiftDataConnector, UsernamePasswordCredentialCapsule> b)
		{
			b.SchemaVersion(CapsuleConstants.SchemaVersion);
			b.UiProfile(KnownUiProfiles.UsernamePassword);

			b.Base(c => c.ServerName);
			b.Base(c => c.Port);
			b.Base(c => c.DatabaseName);
			b.Base(c => c.UseSSL);
			b.Base(c => c.CustomProperties);

			b.Base(c => c.Schemas);
			b.Base(c => c.FilterSchemas);
			b.Base(c => c.FilterSchemasMode);
			b.Base(c => c.SelectTimeout);
			b.Base(c => c.CommandTimeout);
			b.Base(c => c.ExportTimeout);

			b.SharedAuthShape(c => c.IntegratedSecurity);

			// User name and password are held in the credential capsule.
			b.CapsuleField(
				KnownUiProfiles.UsernamePassword,
				"username",
				c => c.UserName,
				capsule => capsule.UserName);

			// The field names are those the UI profile declares: the form values are keyed by them.
			b.CapsuleField(
				KnownUiProfiles.UsernamePassword,
				"password",
				c => c.Password,
				capsule => capsule.Password);

			b.NoCapsuleMutableState();
		}
	}
}
