using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors.SqlDialectsType;

namespace Morph.CSContracts.DataConnectors.Capsules
{
    /// <summary>
    /// <para type="description">Reusable routing engine for connectors whose state is modelled by a <see cref="RouteBuilder{TConnector, TCapsule}"/>.
    /// Every shared to capsule movement, capsule value projection, form materialization, form value extraction and editor field
    /// access is derived from the single declaration; no per property method is handwritten.
    /// A connector therefore only supplies the <see cref="Build(RouteBuilder{TConnector, TCapsule})"/> override.</para>
    /// </summary>
    public abstract class DeclarativeCapsuleRouter<TConnector, TCapsule> : DataConnectorCapsuleRouter<TConnector, TCapsule>
        where TConnector : DataConnectorBase, new()
        where TCapsule : class, new()
    {
        /// <summary>
        /// <para type="description">Single declaration of every route, evaluated once on first use and frozen
        /// thereafter. Subclasses describe their routes and UI profile scopes on the builder.</para>
        /// </summary>
        protected abstract void Build(RouteBuilder<TConnector, TCapsule> b);

        /// <summary>
        /// <para type="description">Compiled declaration, built lazily so subclass constructor logic
        /// runs before the declaration body is evaluated.</para>
        /// </summary>
        private readonly Lazy<RouteBuilder<TConnector, TCapsule>> routes;

        /// <summary>
        /// <para type="description">Shared empty result for profiles that are unknown or not form shaped.</para>
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> EmptyValues =
            new Dictionary<string, string>();

        /// <summary>
        /// Constructor
        /// </summary>
        protected DeclarativeCapsuleRouter()
        {
            // Lazy with the default mode runs BuildRoutes at most once even under concurrent first
            // access; a constructor call to Build would run before the subclass constructor body.
            routes = new Lazy<RouteBuilder<TConnector, TCapsule>>(BuildRoutes);
        }

        /// <summary>
        /// <para type="description">Evaluates the declaration, freezes it and validates it.</para>
        /// </summary>
        private RouteBuilder<TConnector, TCapsule> BuildRoutes()
        {
            // Order matters: Build fills the builder, Freeze stops further changes, and validation
            // then sees the final declaration; an exception here surfaces on every access to
            // routes.Value.
            RouteBuilder<TConnector, TCapsule> builder = new RouteBuilder<TConnector, TCapsule>();
            Build(builder);
            builder.Freeze();
            ValidateDeclaration(builder);
            return builder;
        }

        /// <summary>
        /// <para type="description">Validates the compiled declaration against its profiles exactly once, at the
        /// end of declaration evaluation, rather than on every projection. For every form shaped profile, each recorded
        /// field needs exactly one constant route whose capsule property suits the field's value kind, and every
        /// constant route of the scope must name a recorded field of the profile. Any violation is a declaration defect
        /// and is rejected immediately.</para>
        /// </summary>
        private void ValidateDeclaration(RouteBuilder<TConnector, TCapsule> builder)
        {
            List<string> profileKeys = new List<string> { builder.BaseUiProfileKey() };
            // Base key first, then each scope key once in declaration order, so each profile is
            // validated a single time even when several scopes share a key.
            foreach (RouteBuilder<TConnector, TCapsule>.ProfileScope scope in builder.UiScopes().Where(candidate => !profileKeys.Contains(candidate.ProfileKey())))
            {
                profileKeys.Add(scope.ProfileKey());
            }

            foreach (string profileKey in profileKeys)
            {
                // Unknown or non form shaped profiles carry no recorded fields to check, so their
                // routes are not validated here.
                if (!KnownUiProfiles.TryFind(profileKey, out CapsuleUiProfile profile) || !profile.IsFormShaped)
                {
                    continue;
                }

                List<RouteBuilder<TConnector, TCapsule>.CapsuleRoute> scopeRoutes = builder.CapsuleRoutes()
                    .Where(route => route.ProfileKey() == profileKey)
                    .ToList();
                foreach (CapsuleFormField field in profile.FormFields)
                {
                    List<RouteBuilder<TConnector, TCapsule>.CapsuleRoute> fieldRoutes = scopeRoutes
                        .Where(route => route.FieldName() == field.Name)
                        .ToList();
                    if (fieldRoutes.Count == 0)
                    {
                        throw new InvalidOperationException(
                            $"[declaration.form.uncovered] {GetType().Name} scope {profileKey} has no constant route for field {field.Name}; solely non editable fields must not be recorded, so every recorded field requires its constant route.");
                    }

                    if (fieldRoutes.Count > 1)
                    {
                        throw new InvalidOperationException(
                            $"[declaration.form.ambiguous] {GetType().Name} scope {profileKey} field {field.Name} has {fieldRoutes.Count} constant routes; a recorded field requires exactly one constant route.");
                    }

                    RouteBuilder<TConnector, TCapsule>.CapsuleRoute fieldRoute = fieldRoutes[0];
                    // Only string capsule properties pass; any other field kind fails validation,
                    // which keeps ConvertSubmittedValue's string only conversion from ever
                    // throwing for a validated form field.
                    if (!IsCompatibleKind(field.Kind, fieldRoute.CapsuleProperty().PropertyType))
                    {
                        throw new InvalidOperationException(
                            $"[declaration.form.kind-mismatch] {GetType().Name} scope {profileKey} field {field.Name} routes value kind {field.Kind} to {typeof(TCapsule).Name}.{fieldRoute.CapsuleProperty().Name} of type {fieldRoute.CapsuleProperty().PropertyType}");
                    }
                }

                // The reverse check: a route naming a field the profile does not record would
                // never be reached by materialization, so it is rejected rather than silently
                // ignored.
                foreach (RouteBuilder<TConnector, TCapsule>.CapsuleRoute route in scopeRoutes)
                {
                    if (profile.FindField(route.FieldName()) == null)
                    {
                        throw new InvalidOperationException(
                            $"[declaration.form.unknown-field] {GetType().Name} scope {profileKey} constant routes field {route.FieldName()} which is not a recorded field of its UI profile.");
                    }
                }
            }
        }

        /// <summary>
        /// <para type="description">Decides whether a field value kind is compatible with the capsule target CLR type.
        /// <see cref="FormFieldKind.Text"/> and <see cref="FormFieldKind.Secret"/> carry text and require a <see cref="string"/> capsule
        /// property. Every other value kind is rejected.</para>
        /// </summary>
        private static bool IsCompatibleKind(FormFieldKind kind, Type targetType)
        {
            return kind switch
            {
                FormFieldKind.Text or FormFieldKind.Secret => targetType == typeof(string),
                _ => false,
            };
        }

        /// <inheritdoc/>
        public override string CapsuleSchemaVersion => routes.Value.SchemaVersion();

        /// <summary>
        /// <para type="description">Resolves the UI profile key from the <b>currently persisted</b> shared connector. Uses the first
        /// UI profile scope whose predicate is satisfied, falling back to the fixed base capsule key. See the notes on
        /// <see cref="DataConnectorCapsuleRouter{TConnector, TCapsule}.GetUiProfileKey"/>
        /// for why this is intentionally not called with a projection.</para>
        /// </summary>
        public override string GetUiProfileKey(DataConnectorBase sharedConnector)
        {
            RouteBuilder<TConnector, TCapsule> builder = routes.Value;
            // Scopes are tried in declaration order and the first matching predicate wins, so a
            // broader predicate declared earlier hides later ones; a connector of another type
            // always gets the base key.
            if (builder.UiScopes().Count > 0 && sharedConnector is TConnector connector)
            {
                foreach (RouteBuilder<TConnector, TCapsule>.ProfileScope scope in builder.UiScopes().Where(candidate => candidate.Predicate()(connector)))
                {
                    return scope.ProfileKey();
                }
            }

            return builder.BaseUiProfileKey();
        }

        /// <inheritdoc/>
        public override bool SupportsPerUser(DataConnectorBase sharedConnector)
        {
            if (sharedConnector is not TConnector connector)
            {
                return false;
            }

            RouteBuilder<TConnector, TCapsule> builder = routes.Value;
            // Unconditional declaration (no per user predicate): supports session scoped configuration.
            // With predicates: session scoped only when none of them matches the shared connector.
            return builder.PerUserPredicates().Count == 0 || !builder.PerUserPredicates().Any(predicate => predicate(connector));
        }

        /// <inheritdoc/>
        public override CapsuleMutableStateMode GetMutableStateMode(DataConnectorBase sharedConnector)
        {
            // Depends only on the declaration, never on the connector passed in.
            return routes.Value.HasMutableState()
                ? CapsuleMutableStateMode.Capsule
                : CapsuleMutableStateMode.None;
        }

        /// <summary>
        /// <para type="description">Fingerprint over the declared authentication shape properties of the shared connector. The value
        /// string conversion is culture invariant, so the stored fingerprint stays stable across machines.</para>
        /// </summary>
        public override string ComputeAuthShapeFingerprint(DataConnectorBase sharedConnector)
        {
            if (sharedConnector is not TConnector connector)
            {
                throw new InvalidOperationException(
                    $"[declaration.type.mismatch] {GetType().Name} can only fingerprint a shared connector of type {typeof(TConnector).Name}, not {sharedConnector?.GetType().Name ?? "<null>"}");
            }

            // Each property contributes "Name=value|", so for properties A=1 and B=x the hashed
            // text is "A=1|B=x|"; the separators keep adjacent values from merging into an
            // identical string. The result is uppercase hex of the SHA-256 digest, 64 characters.
            StringBuilder text = new StringBuilder();
            foreach (PropertyInfo property in routes.Value.AuthShapeProperties())
            {
                text.Append(property.Name).Append('=');
                // A null value contributes an empty string, so null and empty string give the same
                // fingerprint.
                text.Append(InvariantText(property.GetValue(connector)));
                text.Append('|');
            }

            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text.ToString())));
        }

        /// <inheritdoc/>
        protected override CapsuleProjectionResult ProjectTyped(TConnector sharedConnectorClone, TCapsule capsule, bool hasUsableCapsule)
        {
            RouteBuilder<TConnector, TCapsule> builder = routes.Value;
            // The profile is resolved from the clone before any route writes to it, so the
            // projection cannot change which scope applies.
            string profileKey = GetUiProfileKey(sharedConnectorClone);

            // Target properties served by a constant route in the active scope take the capsule value, and every other
            // bound target is cleared to its inert value. Properties with no route at all are never touched.
            HashSet<PropertyInfo> activeTargets = new HashSet<PropertyInfo>(
                builder.CapsuleRoutes().Where(route => route.AppliesTo(profileKey)).Select(static route => route.ConnectorProperty()));

            foreach (RouteBuilder<TConnector, TCapsule>.CapsuleRoute route in builder.CapsuleRoutes())
            {
                if (route.AppliesTo(profileKey))
                {
                    // Without a usable capsule every active route is written with its inert value,
                    // so a connector never shows values left over from the shared copy or from
                    // another user; only with a usable, non null capsule are stored values copied
                    // across.
                    object? value = hasUsableCapsule && capsule != null
                        ? route.CapsuleProperty().GetValue(capsule)
                        : InertValue(route.ConnectorProperty().PropertyType);
                    route.ConnectorProperty().SetValue(sharedConnectorClone, value);
                }
                else if (!activeTargets.Contains(route.ConnectorProperty()))
                {
                    route.ConnectorProperty().SetValue(sharedConnectorClone, InertValue(route.ConnectorProperty().PropertyType));
                }
            }

            return new CapsuleProjectionResult
            {
                ProjectedConnector = sharedConnectorClone,
                HasCapsuleValuesApplied = hasUsableCapsule && capsule != null,
            };
        }

        /// <inheritdoc/>
        protected override CapsuleSplitResult SplitForSaveTyped(TConnector currentSharedConnector, TCapsule? currentCapsule, TConnector editedProjection)
        {
            RouteBuilder<TConnector, TCapsule> builder = routes.Value;
            // The scope comes from the persisted shared connector, not the edited projection, so
            // an edit to a scope predicate property takes effect on the next save.
            string profileKey = GetUiProfileKey(currentSharedConnector);
            CapsuleDiffKinds diffKinds = CapsuleDiffKinds.None;

            // Shared base properties are compared first, then the authentication shape properties.
            // Break after the first change so each kind is reported once.
            foreach (PropertyInfo property in builder.SharedBaseProperties())
            {
                if (!ValuesEqual(property.GetValue(currentSharedConnector), property.GetValue(editedProjection)))
                {
                    diffKinds |= CapsuleDiffKinds.SharedBase;
                    break;
                }
            }

            foreach (PropertyInfo property in builder.AuthShapeProperties())
            {
                if (!ValuesEqual(property.GetValue(currentSharedConnector), property.GetValue(editedProjection)))
                {
                    diffKinds |= CapsuleDiffKinds.SharedAuthShape;
                    break;
                }
            }

            // Read every capsule bound property of the active scope straight out of the projection. The typed value is
            // stored on the capsule and shared with the change comparison, so no route relies on string round trips.
            TCapsule updatedCapsule = new TCapsule();
            foreach (RouteBuilder<TConnector, TCapsule>.CapsuleRoute route in builder.CapsuleRoutes())
            {
                if (!route.AppliesTo(profileKey))
                {
                    continue;
                }

                object? editedValue = route.ConnectorProperty().GetValue(editedProjection);
                route.CapsuleProperty().SetValue(updatedCapsule, editedValue);

                // With no current capsule, the comparison baseline is the inert value, so an edit
                // that leaves a field empty (string empty, value type default) reports no payload
                // change, while any non empty value does.
                object? currentValue = currentCapsule == null
                    ? InertValue(route.CapsuleProperty().PropertyType)
                    : route.CapsuleProperty().GetValue(currentCapsule);
                if (!ValuesEqual(currentValue, editedValue))
                {
                    diffKinds |= CapsuleDiffKinds.CapsulePayload;
                }
            }

            // Always clean a clone of the edited projection back to neutral for all route targets:
            // bool defaults false, numeric default zero, string default empty, reference types null.
            TConnector updatedConnector = (TConnector)editedProjection.Clone();
            foreach (RouteBuilder<TConnector, TCapsule>.CapsuleRoute route in builder.CapsuleRoutes())
            {
                route.ConnectorProperty().SetValue(updatedConnector, InertValue(route.ConnectorProperty().PropertyType));
            }

            return new CapsuleSplitResult
            {
                UpdatedSharedConnector = updatedConnector,
                UpdatedCapsule = updatedCapsule,
                DiffKinds = diffKinds,
            };
        }

        /// <inheritdoc/>
        protected override TCapsule MaterializeFromFormTyped(TConnector sharedConnector, IReadOnlyDictionary<string, string> submittedValues, TCapsule? currentCapsule)
        {
            RouteBuilder<TConnector, TCapsule> builder = routes.Value;
            string profileKey = GetUiProfileKey(sharedConnector);
            if (!KnownUiProfiles.TryFind(profileKey, out CapsuleUiProfile? profile))
            {
                throw new InvalidOperationException(
                    $"[capsule.materialize.profile] {GetType().Name} cannot materialize an unknown UI profile {profileKey}.");
            }

            if (!profile.IsFormShaped)
            {
                throw new InvalidOperationException(
                    $"[capsule.materialize.not-form-shaped] UI profile {profileKey} is not form shaped; ExtractFormValues is the symmetric inverse of MaterializeFromForm only for profiles with form fields.");
            }

            // A server request with a field id the scope does not declare, for example a field advertised only by another client, is a
            // client to service mismatch rather than user error, so it is rejected explicitly. The rejection names the field and the
            // scope, never the value, because this exact path carries a secret field value on its happy path.
            foreach (string fieldName in submittedValues.Keys)
            {
                if (profile.FindField(fieldName) == null)
                {
                    throw new ArgumentException(
                        $"[capsule.materialize.unknown-field] Cannot materialize value for field {fieldName} because it is not a field of UI profile {profileKey}.",
                        nameof(submittedValues));
                }
            }

            TCapsule capsule = new TCapsule();

            foreach (CapsuleFormField field in profile.FormFields)
            {
                // Looked up by exact profile key rather than AppliesTo, matching the rule checked
                // in ValidateDeclaration; that validation runs on first access of routes.Value, so
                // this throw only guards profiles reached without it.
                RouteBuilder<TConnector, TCapsule>.CapsuleRoute? route = builder.CapsuleRoutes().FirstOrDefault(candidate => candidate.ProfileKey() == profileKey && candidate.FieldName() == field.Name);
                if (route == null)
                {
                    throw new InvalidOperationException(
                        $"[capsule.materialize.uncovered] {GetType().Name} UI profile {profileKey} has no constant route for field {field.Name}.");
                }

                bool submitted = submittedValues.TryGetValue(field.Name, out string? submittedValue);

                if (field.Kind == FormFieldKind.Secret)
                {
                    // An absent or empty secret means keep what is stored: the current capsule's
                    // value is copied so a form that never echoes secrets back does not erase
                    // them. With no current capsule there is nothing to keep, so a required secret
                    // fails and an optional one stays at the capsule default.
                    if (!submitted || string.IsNullOrEmpty(submittedValue))
                    {
                        if (currentCapsule == null)
                        {
                            if (field.Required)
                            {
                                throw new ArgumentException(
                                    $"[capsule.materialize.required-missing] {field.Name} is required for missing value for {profileKey}.",
                                    nameof(submittedValues));
                            }

                            continue;
                        }

                        object? keptValue = route.CapsuleProperty().GetValue(currentCapsule);
                        route.CapsuleProperty().SetValue(capsule, keptValue);
                        continue;
                    }
                }

                // Non secret fields and non empty secrets continue here; an omitted optional field
                // is left at the capsule default, not copied from the current capsule.
                if (!submitted)
                {
                    if (field.Required)
                    {
                        throw new ArgumentException(
                            $"[capsule.materialize.required-missing] {field.Name} is required for missing value for {profileKey}.",
                            nameof(submittedValues));
                    }

                    continue;
                }

                // A submitted but blank required value is rejected by label, whereas an absent one
                // is rejected above by field name; whitespace alone counts as blank here.
                if (field.Required && string.IsNullOrWhiteSpace(submittedValue))
                {
                    throw new ArgumentException($"{field.Label} is required.");
                }

                object value = ConvertSubmittedValue(submittedValue, route.CapsuleProperty().PropertyType);
                route.CapsuleProperty().SetValue(capsule, value);
            }

            return capsule;
        }

        /// <inheritdoc/>
        protected override IReadOnlyDictionary<string, string> ExtractFormValuesTyped(TConnector sharedConnector)
        {
            string profileKey = GetUiProfileKey(sharedConnector);
            if (!KnownUiProfiles.TryFind(profileKey, out CapsuleUiProfile? profile) ||
                !profile.IsFormShaped)
            {
                return EmptyValues;
            }

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (RouteBuilder<TConnector, TCapsule>.CapsuleRoute route in routes.Value.CapsuleRoutes())
            {
                if (!route.AppliesTo(profileKey) || route.FieldName() == null)
                {
                    continue;
                }

                CapsuleFormField? field = profile.FindField(route.FieldName()!);
                // Only Text fields are extracted, so secret values are never returned to the form;
                // ExtractFormValues paired with MaterializeFromForm keeps the stored secret
                // because the empty submission means keep.
                if (field == null || field.Kind != FormFieldKind.Text)
                {
                    continue;
                }

                object? value = route.ConnectorProperty().GetValue(sharedConnector);
                // Null becomes an empty string, so an unset value and an empty one look the same
                // to the form.
                values[route.FieldName()!] = value?.ToString() ?? string.Empty;
            }

            return values;
        }

        /// <inheritdoc/>
        public override IReadOnlyDictionary<string, string> ReadEditorFields(DataConnectorBase connector)
        {
            ArgumentNullException.ThrowIfNull(connector);
            if (connector is not TConnector typedConnector)
            {
                throw new InvalidOperationException(
                    $"[capsule.form.shared-connector] {GetType().Name} expects type {typeof(TConnector).Name} to read editor fields, not type {connector.GetType().Name}");
            }

            RouteBuilder<TConnector, TCapsule> builder = routes.Value;
            string profileKey = GetUiProfileKey(typedConnector);
            if (!KnownUiProfiles.TryFind(profileKey, out CapsuleUiProfile? profile) || !profile.IsFormShaped)
            {
                return EmptyValues;
            }

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (RouteBuilder<TConnector, TCapsule>.CapsuleRoute route in builder.CapsuleRoutes())
            {
                // Unlike ExtractFormValuesTyped, this reads secret fields too, since any recorded
                // field of the profile passes.
                if (!route.AppliesTo(profileKey) || route.FieldName() == null || profile.FindField(route.FieldName()!) == null)
                {
                    continue;
                }

                object? value = route.ConnectorProperty().GetValue(typedConnector);
                values[route.FieldName()!] = value?.ToString() ?? string.Empty;
            }

            return values;
        }

        /// <inheritdoc/>
        public override void WriteEditorFields(DataConnectorBase connector, IReadOnlyDictionary<string, string> values)
        {
            ArgumentNullException.ThrowIfNull(connector);
            ArgumentNullException.ThrowIfNull(values);
            if (connector is not TConnector typedConnector)
            {
                throw new InvalidOperationException(
                    $"[capsule.form.shared-connector] {GetType().Name} expects type {typeof(TConnector).Name} to write editor fields, not type {connector.GetType().Name}");
            }

            RouteBuilder<TConnector, TCapsule> builder = routes.Value;
            string profileKey = GetUiProfileKey(typedConnector);
            if (!KnownUiProfiles.TryFind(profileKey, out CapsuleUiProfile? profile) || !profile.IsFormShaped)
            {
                return;
            }

            foreach (RouteBuilder<TConnector, TCapsule>.CapsuleRoute route in builder.CapsuleRoutes())
            {
                if (!route.AppliesTo(profileKey) || route.FieldName() == null || profile.FindField(route.FieldName()!) == null)
                {
                    continue;
                }

                // Fields missing from the dictionary are left unchanged on the connector, so a
                // caller may write a subset.
                if (!values.TryGetValue(route.FieldName()!, out string? value))
                {
                    continue;
                }

                route.ConnectorProperty().SetValue(typedConnector, ConvertSubmittedValue(value, route.ConnectorProperty().PropertyType));
            }
        }

        /// <summary>
        /// <para type="description">Converts a submitted string into a property value. Only string properties are supported.</para>
        /// </summary>
        private static object ConvertSubmittedValue(string? value, Type targetType)
        {
            if (targetType == typeof(string))
            {
                // A null submitted value is stored as an empty string, matching the inert value
                // for strings.
                return value ?? string.Empty;
            }

            throw new InvalidOperationException(
                $"[capsule.materialize.property-type] The declarative router has no string conversion for property type {targetType}");
        }

        /// <summary>
        /// <para type="description">Inert default of a target property type: string is empty, value types take their
        /// default instance, and every other reference type is <see langword="null"/>.</para>
        /// </summary>
        private static object? InertValue(Type type)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }

            // Activator.CreateInstance on a value type yields its zeroed default, for example
            // false for bool and 0 for int.
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// <para type="description">Compares two property values for change detection. Persistable values, links and SQL dialect types are
        /// compared structurally, because their own <c>Equals</c> is reference equality and would otherwise report every save as a
        /// change. Every other type uses its own <c>Equals</c>; a single <c>null</c> side counts as a change.</para>
        /// </summary>
        private static bool ValuesEqual(object? left, object? right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            if (left is IXmlPersistable leftPersistable && right is IXmlPersistable rightPersistable)
            {
                // Both sides are saved under the same element name so only their content decides
                // equality.
                return XNode.DeepEquals(leftPersistable.Save("Value"), rightPersistable.Save("Value"));
            }

            if (left is Link leftLink && right is Link rightLink)
            {
                XElement leftElement = leftLink.Save("Value");
                XElement rightElement = rightLink.Save("Value");
                return XNode.DeepEquals(leftElement, rightElement);
            }

            if (left is ISqlDialectType leftDialect && right is ISqlDialectType rightDialect)
            {
                // Dialects are equal only when runtime type and class name both match, compared
                // ordinally so case differences count as a change.
                return leftDialect.GetType() == rightDialect.GetType() &&
                       string.Equals(leftDialect.ClassName, rightDialect.ClassName, StringComparison.Ordinal);
            }

            // Reached only with two non null values not matched above; mixed types, such as a
            // persistable against a non persistable, fall through to the left value's Equals.
            return left.Equals(right);
        }

        /// <summary>
        /// <para type="description">Invariant text of a property value for the auth shape fingerprint. Formattable
        /// values use their invariant formatting rather than the current culture, so the fingerprint written to a saved
        /// connector is reproducible on any machine and in any session.</para>
        /// </summary>
        private static string InvariantText(object? value)
        {
            return value switch
            {
                null => string.Empty,
                IFormattable formattable => formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
                _ => value.ToString() ?? string.Empty,
            };
        }
    }
}
