using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;

namespace Morph.CSContracts.DataConnectors.DatabaseConnectors
{
	// Credential capsule holding the PostgreSQL user name and password.
	public sealed class PostgreSqlCredentialCapsule
	{
		/// <summary>
		/// Both fields start as empty strings, so a new capsule never holds null for either value.
		/// </summary>
		private string _userName = string.Empty;
		private string _password = string.Empty;

		public PostgreSqlCredentialCapsule() { }

		public string UserName { get => _userName; set => _userName = value; }
		public string Password { get => _password; set => _password = value; }
	}

	/// <summary>
	/// Routes PostgreSQL connector settings: plain settings stay on the connector, user name and
	/// password go to the credential capsule.
	/// </summary>
	public sealed class PostgreSqlCapsuleRouter
		: DeclarativeCapsuleRouter<PostgreSqlDataConnector, PostgreSqlCredentialCapsule>
	{
		public PostgreSqlCapsuleRouter() { }

		protected override void Build(RouteBuilder<PostgreSqlDataConnector, PostgreSqlCredentialCapsule> b)
		{
			b.SchemaVersion(CapsuleConstants.SchemaVersion);
			b.UiProfile(KnownUiProfiles.UsernamePassword);

			// Per-user credentials are withheld whenever the connector reports it has no Java
			// driver.
			b.ForbidPerUserWhen(c => c.DoesNotHaveJavaDriver());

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

			// Integrated security is routed as shared authentication, apart from the capsule
			// fields below.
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
