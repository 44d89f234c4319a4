using System.Reflection;

namespace Morph.CSContracts.DataConnectors.Capsules;

/// <summary>
/// Fluent builder that records how a connector's properties map onto its credential capsule. Each
/// method only records state; nothing is checked against a connector instance here. Every mutating
/// method returns the same builder for chaining.
/// </summary>
public sealed partial class RouteBuilder< TConnector, TCapsule >
	where TConnector : DataConnectorBase, new()
	where TCapsule : class, new()
{
	private bool		hasCapsuleMutableState_;
	private string		schemaVersion_				= ConnectorCredentialCapsuleRecord.CurrentSchemaVersion;
	private string	uiProfileKey_				 = KnownUiProfiles.UsernamePassword.Key;
	private readonly List< PropertyInfo >	sharedProperties_ = new();
	private readonly List< PropertyInfo >	sharedAuthShapeProperties_ = new();
	private readonly IList< MappingEntry > mappings_ = new List< MappingEntry >();
	private readonly IList< UiProfileOverride > uiProfileOverrides_ = new List< UiProfileOverride >();
	private readonly IList< Func< TConnector, bool > > forbidPerUserWhenPredicates_ = new List< Func< TConnector, bool > >();

	public RouteBuilder<TConnector, TCapsule> SchemaVersion( string version )
	{
		if ( string.IsNullOrWhiteSpace( version ) )
		{
			throw new ArgumentException( "Schema version must be non-empty.", nameof( version ) );
		}

		this.schemaVersion_ = version;
		return this;
	}

	/// <summary>Select the UI profile this connector's capsule follows. Use
	/// <see cref="UiProfileOverrideWhen"/> for a conditional override.</summary>
	public RouteBuilder<TConnector, TCapsule> UiProfile( CapsuleUiProfile profile )
	{
		ArgumentNullException.ThrowIfNull( profile );

		if ( string.IsNullOrWhiteSpace( profile.Key ) )
		{
			throw new ArgumentException( "UI profile key must be non-empty.", nameof( profile ) );
		}

		// Only the key is kept, not the profile object. A later call replaces an earlier one.
		this.uiProfileKey_ = profile.Key;
		return this;
	}

	/// <summary>Register a UI profile to use instead of the default (and <see cref="UiProfile"/>) one when
	/// <paramref name="predicate"/> holds against the connector instance.</summary>
	public RouteBuilder<TConnector, TCapsule> UiProfileOverrideWhen( Func< TConnector, bool > predicate, CapsuleUiProfile profile )
	{
		ArgumentNullException.ThrowIfNull( predicate );
		ArgumentNullException.ThrowIfNull( profile );

		if ( string.IsNullOrWhiteSpace( profile.Key ) )
		{
			throw new ArgumentException( "UI profile key must be non-empty.", nameof( profile ) );
		}

		// Overrides accumulate in call order, and a later one does not replace an earlier one.
		this.uiProfileOverrides_.Add( new UiProfileOverride( predicate, profile.Key ) );
		return this;
	}

	/// <summary>Register a predicate marking the connector instances that must never be treated as
	/// tenant-shareable.</summary>
	public RouteBuilder<TConnector, TCapsule> ForbidPerUserWhen( Func< TConnector, bool > predicate )
	{
		ArgumentNullException.ThrowIfNull( predicate );

		this.forbidPerUserWhenPredicates_.Add( predicate );
		return this;
	}

	/// <summary>
	/// Maps a connector-owned property to the capsule property of the same name and type.
	/// </summary>
	public RouteBuilder<TConnector, TCapsule> Base< TValue >( System.Linq.Expressions.Expression<Func< TConnector, TValue > > connectorProperty )
	{
		// Throws if the expression is not a plain property access, or if the property is not both
		// readable and writable. Registering the same property twice adds it twice.
		var sourceProperty = RouteBuilder< TConnector, TCapsule >.ResolveProperty( connectorProperty );
		RouteBuilder< TConnector, TCapsule >.EnsureMutableProperty( sourceProperty );
		this.sharedProperties_.Add( sourceProperty );
		return this;
	}

	/// <summary>
	/// Registers the connector-base properties Name, Note and DocumentationLink as shared properties.
	/// Idempotent: skips any property the route already registers via <see cref="Base"/>.
	/// </summary>
	internal void RegisterBaseSharedProperties()
	{
		var connectorType = typeof( TConnector );
		// Each lambda gets its own parameter node.
		var parameter = System.Linq.Expressions.Expression.Parameter( connectorType, "connector" );
		// The getters are looked up on DataConnectorBase, so this works for any TConnector. The
		// null-forgiving operator relies on those public getters existing.
		this.RegisterIfMissing( System.Linq.Expressions.Expression.Lambda< Func< TConnector, string > >(
			System.Linq.Expressions.Expression.Property( parameter, typeof( DataConnectorBase ).GetMethod( "get_Name", Type.EmptyTypes )! ),
			parameter ) );
		parameter = System.Linq.Expressions.Expression.Parameter( connectorType, "connector" );
		this.RegisterIfMissing( System.Linq.Expressions.Expression.Lambda< Func< TConnector, string > >(
			System.Linq.Expressions.Expression.Property( parameter, typeof( DataConnectorBase ).GetMethod( "get_Note", Type.EmptyTypes )! ),
			parameter ) );
		parameter = System.Linq.Expressions.Expression.Parameter( connectorType, "connector" );
		this.RegisterIfMissing( System.Linq.Expressions.Expression.Lambda< Func< TConnector, Link > >(
			System.Linq.Expressions.Expression.Property( parameter, typeof( DataConnectorBase ).GetMethod( "get_DocumentationLink", Type.EmptyTypes )! ),
			parameter ) );
	}

	private void RegisterIfMissing< TValue >( System.Linq.Expressions.Expression<Func< TConnector, TValue > > connectorProperty )
	{
		var resolved = RouteBuilder< TConnector, TCapsule >.ResolveProperty( connectorProperty );

		// Matches by name only, so a property already added through Base is skipped and repeat
		// calls add nothing.
		if ( !this.sharedProperties_.Exists( existing => existing.Name == resolved.Name ) )
		{
			this.Base( connectorProperty );
		}
	}

	/// <summary>Declare a connector-owned property as part of a shared auth shape. The property is
	/// recorded separately from the ordinary <see cref="Base"/> members.</summary>
	public RouteBuilder<TConnector, TCapsule> SharedAuthShape< TValue >( System.Linq.Expressions.Expression<Func< TConnector, TValue > > connectorProperty )
	{
		var sourceProperty = RouteBuilder< TConnector, TCapsule >.ResolveProperty( connectorProperty );
		RouteBuilder< TConnector, TCapsule >.EnsureMutableProperty( sourceProperty );
		this.sharedAuthShapeProperties_.Add( sourceProperty );
		return this;
	}

	/// <summary>
	/// Maps a connector-owned property to a capsule property where either side may have a distinct name.
	/// </summary>
	public RouteBuilder<TConnector, TCapsule> Capsule< TValue >( System.Linq.Expressions.Expression<Func< TConnector, TValue > > connectorProperty, System.Linq.Expressions.Expression<Func< TCapsule, TValue > > capsuleProperty )
	{
		var sourceProperty = RouteBuilder< TConnector, TCapsule >.ResolveProperty( connectorProperty );
		var targetProperty = RouteBuilder< TConnector, TCapsule >.ResolveProperty( capsuleProperty );
		RouteBuilder< TConnector, TCapsule >.EnsureMappedProperties( sourceProperty, targetProperty );
		// A null profile key and field name make this mapping ungated, so it applies under every
		// UI profile.
		this.mappings_.Add( new MappingEntry( sourceProperty, targetProperty, null, null ) );
		return this;
	}

	/// <summary>Maps a connector-owned property to a capsule property bound to the named field
	/// <paramref name="fieldName"/> of the UI profile <paramref name="shape"/>. The field must be
	/// declared by <paramref name="shape"/>.
	/// </summary>
	public RouteBuilder<TConnector, TCapsule> CapsuleField< TValue >( CapsuleUiProfile shape, string fieldName, System.Linq.Expressions.Expression<Func< TConnector, TValue > > connectorProperty, System.Linq.Expressions.Expression<Func< TCapsule, TValue > > capsuleProperty )
	{
		ArgumentNullException.ThrowIfNull( shape );

		if ( string.IsNullOrWhiteSpace( fieldName ) )
		{
			throw new ArgumentException( "Field name must be non-empty.", nameof( fieldName ) );
		}

		// Checked at registration, so a wrong field name fails while the route is built rather
		// than when credentials are read.
		if ( shape.FindField( fieldName ) is null )
		{
			throw new InvalidOperationException( $"UI profile '{shape.Key}' declares no form field '{fieldName}'." );
		}

		var sourceProperty = RouteBuilder< TConnector, TCapsule >.ResolveProperty( connectorProperty );
		var targetProperty = RouteBuilder< TConnector, TCapsule >.ResolveProperty( capsuleProperty );
		RouteBuilder< TConnector, TCapsule >.EnsureMappedProperties( sourceProperty, targetProperty );
		// Gated on the profile key; see MappingEntry.AppliesTo.
		this.mappings_.Add( new MappingEntry( sourceProperty, targetProperty, shape.Key, fieldName ) );
		return this;
	}

	/// <summary>Declare that this connector's capsule has no mutable state (the default).</summary>
	public RouteBuilder<TConnector, TCapsule> NoCapsuleMutableState()
	{
		this.hasCapsuleMutableState_ = false;
		return this;
	}

	/// <summary>Opt this connector into mutable capsule state -- the inverse of
	/// <see cref="NoCapsuleMutableState"/>.</summary>
	public RouteBuilder<TConnector, TCapsule> CapsuleHasMutableState()
	{
		this.hasCapsuleMutableState_ = true;
		return this;
	}

	private static void EnsureMutableProperty( PropertyInfo property )
	{
		if ( !property.CanRead || !property.CanWrite )
		{
			throw new InvalidOperationException( $"Mapped property {property.DeclaringType?.Name}.{property.Name} must be read/write." );
		}
	}

	private static void EnsureMappedProperties( PropertyInfo sourceProperty, PropertyInfo targetProperty )
	{
		// Types must match exactly and no conversion is tried. For example, int against long is
		// rejected.
		if ( sourceProperty.PropertyType != targetProperty.PropertyType )
		{
			throw new InvalidOperationException( $"Mapped property {typeof(TConnector).Name}.{sourceProperty.Name} type {sourceProperty.PropertyType} does not match capsule property {typeof(TCapsule).Name}.{targetProperty.Name} type {targetProperty.PropertyType}" );
		}

		// Both sides need a setter. Readability is not checked here.
		if ( !sourceProperty.CanWrite || !targetProperty.CanWrite )
		{
			throw new InvalidOperationException( $"Mapped properties {sourceProperty.Name} and {targetProperty.Name}" );
		}
	}

	public static PropertyInfo ResolveProperty< TOwner, TValue >( System.Linq.Expressions.Expression<Func< TOwner, TValue > > expression )
	{
		ArgumentNullException.ThrowIfNull( expression );

		var body = expression.Body;

		// When the lambda's value type differs from the property's type, the access is wrapped in
		// a Convert node, such as boxing to object. Unwrapping it reaches the member access.
		if ( body is System.Linq.Expressions.UnaryExpression unary
			&& unary.NodeType == System.Linq.Expressions.ExpressionType.Convert )
		{
			body = unary.Operand;
		}

		// Only properties are accepted; fields and method calls fall through to the exception. A
		// nested access such as c => c.A.B yields B's PropertyInfo, declared on A's type.
		if ( body is System.Linq.Expressions.MemberExpression memberExpression
			&& memberExpression.Member is PropertyInfo propertyInfo )
		{
			return propertyInfo;
		}

		throw new ArgumentException( $"Expression must be a simple property accessor: {expression}" );
	}

	internal List< PropertyInfo > SharedPropertiesForTest()
	{
		// Returns the live list, not a copy, so changes a caller makes show up in the builder.
		return this.sharedProperties_;
	}

	internal List< PropertyInfo > SharedAuthShapePropertiesForTest()
	{
		return this.sharedAuthShapeProperties_;
	}

	internal IList< MappingEntry > MappingsForTest()
	{
		return this.mappings_;
	}

	internal string SchemaVersionForTest()
	{
		return this.schemaVersion_;
	}

	internal string UiProfileKeyForTest()
	{
		return this.uiProfileKey_;
	}

	internal IList< UiProfileOverride > UiProfileOverridesForTest()
	{
		return this.uiProfileOverrides_;
	}

	internal IList< Func< TConnector, bool > > ForbidPerUserWhenPredicatesForTest()
	{
		return this.forbidPerUserWhenPredicates_;
	}

	internal bool HasCapsuleMutableStateForTest()
	{
		return this.hasCapsuleMutableState_;
	}

	internal sealed class MappingEntry
	{
		private readonly PropertyInfo connectorProperty_;
		private readonly PropertyInfo capsuleProperty_;
		private readonly string? uiProfileKey_;
		private readonly string? uiFieldName_;

		public MappingEntry( PropertyInfo connectorProperty, PropertyInfo capsuleProperty, string? uiProfileKey, string? uiFieldName )
		{
			this.connectorProperty_ = connectorProperty;
			this.capsuleProperty_ = capsuleProperty;
			this.uiProfileKey_ = uiProfileKey;
			this.uiFieldName_ = uiFieldName;
		}

		public PropertyInfo ConnectorProperty()
		{
			return this.connectorProperty_;
		}

		public PropertyInfo CapsuleProperty()
		{
			return this.capsuleProperty_;
		}

		public string? UiProfileKey()
		{
			return this.uiProfileKey_;
		}

		public string? UiFieldName()
		{
			return this.uiFieldName_;
		}

		/// <summary>True when this mapping should participate for a capsule whose declared UI profile is
		/// <paramref name="capsuleUiProfileKey"/>: ungated mappings (no UiProfileKey) always apply; a gated
		/// mapping applies only when its UiProfileKey names exactly that profile.</summary>
		public bool AppliesTo( string? capsuleUiProfileKey )
		{
			// The comparison is ordinal. A null capsule key matches only ungated mappings.
			return this.uiProfileKey_ is null || this.uiProfileKey_ == capsuleUiProfileKey;
		}
	}

	internal sealed class UiProfileOverride
	{
		private readonly Func< TConnector, bool > predicate_;
		private readonly string profileKey_;

		public UiProfileOverride( Func< TConnector, bool > predicate, string profileKey )
		{
			this.predicate_ = predicate;
			this.profileKey_ = profileKey;
		}

		public Func< TConnector, bool > Predicate()
		{
			return this.predicate_;
		}

		public string ProfileKey()
		{
			return this.profileKey_;
		}
	}
}
