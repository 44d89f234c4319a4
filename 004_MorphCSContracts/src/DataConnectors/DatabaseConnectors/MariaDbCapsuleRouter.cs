using System.Linq.Expressions;
using Morph.CSContracts.DataConnectors.Capsules;

namespace Morph.CSContracts.DataConnectors.DatabaseConnectors
{
  /// <summary>The capsule router for MariaDbDataConnector.</summary>
  public sealed class MariaDbCapsuleRouter :
  DeclarativeCapsuleRouter<MariaDbDataConnector, UsernamePasswordCredentialCapsule>
  {
    /// <summary>Initializes a new router.</summary>
    public MariaDbCapsuleRouter() { }

    /// <summary>Provides the capsule description for the router.</summary>
    /// <param name="b">The route builder.</param>
    /// <remarks>
    /// <para>The user name and password strings are capsulated by this router.</para>
    /// </remarks>
    protected override void Build (RouteBuilder<MariaDbDataConnector, UsernamePasswordCredentialCapsule> b)
    {
      // Only schema version 1 is declared here; the value is kept with the saved settings so a
      // later layout can be told apart.
      b.SchemaVersion(1);
      b.UiProfile (KnownUiProfiles.UsernamePassword);

      b.Base (m => m.ServerName);
      b.Base (m => m.Port);
      b.Base (m => m.DatabaseName);

      // UseLegacyDriver is the only setting that differs from the MySQL router; all other routes
      // are the same.
      b.Base (m => m.UseLegacyDriver);

      b.Base (m => m.CustomProperties);
      b.Base (m => m.Schemas);
      b.Base (m => m.FilterSchemas);
      b.Base (m => m.FilterSchemasMode);
      b.Base (m => m.SelectTimeout);
      b.Base (m => m.CommandTimeout);
      b.Base (m => m.ExportTimeout);

      // User name and password are the only capsule fields, so only they go into the protected
      // container and onto the user-name/password form.
      b.CapsuleField (
        KnownUiProfiles.UsernamePassword, "username",
        m => m.UserName,
        c => c.UserName);

      b.CapsuleField (
        KnownUiProfiles.UsernamePassword, "password",
        m => m.Password,
        c => c.Password);

      // Declares that the capsule holds no state that changes after it is stored.
      b.NoCapsuleMutableState ();
    }
  }
}
