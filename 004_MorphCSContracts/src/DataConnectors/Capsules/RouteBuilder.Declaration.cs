using System.Globalization;
using System.Reflection;

namespace Morph.CSContracts.DataConnectors.Capsules;

/// <summary>
/// The read side of the builder that DeclarativeCapsuleRouter evaluates once a connector's routes
/// are declared: the base UI profile, the conditional profile scopes, the capsule routes and the
/// shared properties, as recorded by the fluent methods.
/// </summary>
public sealed partial class RouteBuilder< TConnector, TCapsule >
{
	private bool frozen_;

	/// <summary>True once the declaration has been evaluated; the router reads it only after that.</summary>
	public bool IsFrozen => this.frozen_;

	/// <summary>Schema versions given as numbers are kept in their invariant text form.</summary>
	public RouteBuilder<TConnector, TCapsule> SchemaVersion( int version )
		=> this.SchemaVersion( version.ToString( CultureInfo.InvariantCulture ) );

	/// <summary>The schema version declared (or the current one when none was).</summary>
	public string SchemaVersion() => this.schemaVersion_;

	/// <summary>Marks the declaration complete.</summary>
	public void Freeze()
	{
		this.frozen_ = true;
	}

	public string BaseUiProfileKey() => this.uiProfileKey_;

	/// <summary>The conditional UI profiles, in declaration order.</summary>
	public IReadOnlyList< ProfileScope > UiScopes()
		=> this.uiProfileOverrides_.Select( o => new ProfileScope( o.Predicate(), o.ProfileKey() ) ).ToList();

	/// <summary>The capsule routes, in declaration order.</summary>
	public IReadOnlyList< CapsuleRoute > CapsuleRoutes()
		=> this.mappings_.Select( m => new CapsuleRoute( m ) ).ToList();

	public IList< Func< TConnector, bool > > PerUserPredicates() => this.forbidPerUserWhenPredicates_;

	public List< PropertyInfo > SharedBaseProperties() => this.sharedProperties_;

	public List< PropertyInfo > AuthShapeProperties() => this.sharedAuthShapeProperties_;

	public sealed class ProfileScope
	{
		private readonly Func< TConnector, bool > predicate_;
		private readonly string profileKey_;

		public ProfileScope( Func< TConnector, bool > predicate, string profileKey )
		{
			this.predicate_ = predicate;
			this.profileKey_ = profileKey;
		}

		public Func< TConnector, bool > Predicate() => this.predicate_;

		public string ProfileKey() => this.profileKey_;
	}

	/// <summary>
	/// A connector property routed into the capsule; FieldName and ProfileKey are null for an
	/// ungated route.
	/// </summary>
	public sealed class CapsuleRoute
	{
		private readonly MappingEntry entry_;

		internal CapsuleRoute( MappingEntry entry )
		{
			this.entry_ = entry;
		}

		public PropertyInfo ConnectorProperty() => this.entry_.ConnectorProperty();

		public PropertyInfo CapsuleProperty() => this.entry_.CapsuleProperty();

		public string? FieldName() => this.entry_.UiFieldName();

		public string? ProfileKey() => this.entry_.UiProfileKey();

		public bool AppliesTo( string? profileKey ) => this.entry_.AppliesTo( profileKey );
	}
}
