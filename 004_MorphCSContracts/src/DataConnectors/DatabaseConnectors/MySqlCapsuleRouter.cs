using System.Linq.Expressions;
using Morph.CSContracts.DataConnectors.Capsules;

namespace Morph.CSContracts.DataConnectors.DatabaseConnectors
{
  /// <summary>The capsule router for MySqlDataConnector.</summary>
  public sealed class MySqlCapsuleRouter : 
  DeclarativeCapsuleRouter<MySqlDataConnector, UsernamePasswordCredentialCapsule>
  {
    /// <summary>Initializes a new router.</summary>
    public MySqlCapsuleRouter() { }

    /// <summary>Provides the capsule description for the router.</summary>
    /// <param name="b">The route builder.</param>
    /// <remarks>
    /// <para>The user name and password strings are capsulated by this router.</para>
    /// </remarks>
    protected override void Build (RouteBuilder<MySqlDataConnector, UsernamePasswordCredentialCapsule> b)
    {
      // Schema version 1 is stored with the settings so a later field layout can be recognised.
      b.SchemaVersion (1);
      b.UiProfile (KnownUiProfiles.UsernamePassword);

      b.Base(m => m.ServerName);
      b.Base(m => m.Port);
      b.Base(m => m.DatabaseName);

      // Ordinary settings, stored outside the protected container; this router has no legacy
      // driver flag.
      b.Base(m => m.CustomProperties);
      b.Base(m => m.Schemas);
      b.Base(m => m.FilterSchemas);
      b.Base(m => m.FilterSchemasMode);
      b.Base(m => m.SelectTimeout);
      b.Base(m => m.CommandTimeout);
      b.Base(m => m.ExportTimeout);

      // The profile matches the one set above, so both credential fields appear on the same entry
      // form.
      b.CapsuleField (
        KnownUiProfiles.UsernamePassword, "username",
        m => m.UserName,
        c => c.UserName);

      b.CapsuleField (
        KnownUiProfiles.UsernamePassword, "password",
        m => m.Password,
        c => c.Password);

      // Declares that the capsule carries no mutable state beyond the two credential fields.
      b.NoCapsuleMutableState();
    }
  }
}
