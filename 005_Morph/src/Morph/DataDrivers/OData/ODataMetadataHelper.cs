/*
 * Answers questions about OData CSDL metadata held in an XDocument, matching elements by local
 * name only, so the same code reads whatever XML namespace the metadata uses, and comparing schema
 * names case-insensitively. Type lookups always go through FindType with a short name from
 * ToShortTypeName, and the property and navigation resolvers walk BaseType chains by repeating
 * that lookup. ResolveTypeForPath starts at an EntitySet or Singleton and follows each path
 * segment through navigation or structural properties, and GetEdmTypeForProperty builds on it.
 * Other methods list singleton-based routes, test whether a route exists, and read version or
 * namespace markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.DataDrivers.OData
{
    /// <summary>
    /// Holds no state; each lookup rescans the document with Descendants, so cost grows with the
    /// size of the metadata.
    /// </summary>
    public static class ODataMetadataHelper
    {
        /// <summary>
        /// Reduces a qualified or collection type name to its bare name, e.g.
        /// "Collection(ns.Order)" becomes "ns.Order" and then "Order". Blank input returns null,
        /// which FindType in turn treats as not found.
        /// </summary>
        public static string ToShortTypeName(string typeFull)
        {
            if (string.IsNullOrWhiteSpace(typeFull))
                return null;

            var t = typeFull;

            // Collection(Namespace.Type) -> Namespace.Type
            if (t.StartsWith("Collection(", StringComparison.Ordinal))
            {
                t = t.Substring("Collection(".Length);
                // Drops only the closing parenthesis that matches the stripped prefix; a prefix
                // without one is still removed.
                if (t.EndsWith(")", StringComparison.Ordinal)) t = t[..^1];
            }

            // LastIndexOf strips a namespace of any depth, so "a.b.Item" gives "Item"; a name with
            // no dot is returned unchanged.
            var i = t.LastIndexOf('.');
            return i >= 0 ? t[(i + 1)..] : t;
        }

        /// <summary>
        /// Returns the first EntityType or ComplexType in document order whose Name matches
        /// ignoring case; the namespace is not compared, so if two schemas declare the same short
        /// name the earlier one wins. Null document or blank name gives null, which ends the
        /// base-type walks that call this.
        /// </summary>
        public static XElement FindType(XDocument xml, string shortName)
        {
            string shortTypeName = shortName;
            if (xml is null || string.IsNullOrWhiteSpace(shortTypeName)) return null;

            return xml.Descendants()
                .FirstOrDefault(a =>
                    (a.Name.LocalName == "EntityType" || a.Name.LocalName == "ComplexType")
                    && string.Equals((string)a.Attribute("Name"), shortTypeName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gathers the Property names of the type and of every base type reachable through
        /// BaseType; the case-insensitive set keeps a name repeated across the chain only once, and
        /// a null starting type yields an empty set.
        /// </summary>
        public static IEnumerable<string> CollectStructuralPropsWithBase(XDocument xml, XElement entityType)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var current = entityType;
            while (current != null)
            {
                foreach (var p in current.Elements().Where(a => a.Name.LocalName == "Property"))
                {
                    var name = (string)p.Attribute("Name");
                    if (!string.IsNullOrWhiteSpace(name)) names.Add(name);
                }

                var baseType = (string)current.Attribute("BaseType");
                if (string.IsNullOrWhiteSpace(baseType)) break;

                // An unresolvable base type makes current null, which ends the loop and keeps the
                // names found so far.
                current = FindType(xml, ToShortTypeName(baseType));
            }

            return names;
        }

        /// <summary>
        /// Returns the target type of a navigation property, searching the type and then its base
        /// types. CSDL v4 declares it in the Type attribute; older CSDL gives Relationship and
        /// ToRole, resolved here through the matching Association End. Returns null when nothing
        /// resolves.
        /// </summary>
        public static string ResolveNavTargetFullType(XDocument xml, XElement entityType, string navName)
        {
            string navigationPropertyName = navName;
            if (xml is null || entityType is null || string.IsNullOrWhiteSpace(navigationPropertyName)) return null;

            var current = entityType;
            while (current != null)
            {
                var nav = current.Elements().FirstOrDefault(a =>
                    a.Name.LocalName == "NavigationProperty"
                    && string.Equals((string)a.Attribute("Name"), navigationPropertyName, StringComparison.OrdinalIgnoreCase));

                if (nav != null)
                {
                    var inline = (string)nav.Attribute("Type");
                    // The returned string may be a collection form; callers pass it through
                    // ToShortTypeName to reach the element type.
                    if (!string.IsNullOrWhiteSpace(inline)) return inline; // may be Collection(ns.Type)

                    var relationshipFull = (string)nav.Attribute("Relationship"); // ns.Assoc
                    var relationshipTo = (string)nav.Attribute("ToRole");
                    // A navigation found but lacking both forms stops the search rather than
                    // trying base types.
                    if (string.IsNullOrWhiteSpace(relationshipFull) || string.IsNullOrWhiteSpace(relationshipTo)) break;

                    // Example: "NS.Customer_Orders" gives "Customer_Orders".
                    var relNameShort = relationshipFull.Split('.').Last();
                    // Accepts an Association matching the short name anywhere, or one whose
                    // parent's Namespace plus "." plus Name equals the full relationship; the
                    // first match in document order is used.
                    var assoc = xml.Descendants().FirstOrDefault(a =>
                        a.Name.LocalName == "Association"
                        && (string.Equals((string)a.Attribute("Name"), relNameShort, StringComparison.OrdinalIgnoreCase)
                            || string.Equals((string)a.Parent?.Attribute("Namespace") + "." + (string)a.Attribute("Name"), relationshipFull, StringComparison.OrdinalIgnoreCase)));

                    if (assoc is null) break;

                    // The End whose Role equals ToRole carries the target entity type in its Type
                    // attribute.
                    var end = assoc.Elements().FirstOrDefault(a =>
                        a.Name.LocalName == "End"
                        && string.Equals((string)a.Attribute("Role"), relationshipTo, StringComparison.OrdinalIgnoreCase));

                    var targetFull = (string)end?.Attribute("Type");
                    if (!string.IsNullOrWhiteSpace(targetFull))
                        return targetFull; // full (may include ns.)

                    // Once the navigation is found on this type, an unresolved association returns
                    // null instead of continuing into base types.
                    break;
                }

                var baseType = (string)current.Attribute("BaseType");
                if (string.IsNullOrWhiteSpace(baseType)) break;

                current = FindType(xml, ToShortTypeName(baseType));
            }

            return null;
        }

        /// <summary>
        /// Returns the raw Type attribute of the first matching Property on the type or its nearest
        /// base that has one; it can be an Edm primitive, a complex type or a Collection(...) form,
        /// and null when no such property exists.
        /// </summary>
        public static string ResolveStructuralFullType(XDocument xml, XElement entityType, string propName)
        {
            string propertyName = propName;
            if (xml is null || entityType is null || string.IsNullOrWhiteSpace(propertyName)) return null;

            var current = entityType;
            while (current != null)
            {
                var prop = current.Elements().FirstOrDefault(a =>
                    a.Name.LocalName == "Property"
                    && string.Equals((string)a.Attribute("Name"), propertyName, StringComparison.OrdinalIgnoreCase));

                if (prop != null)
                    return (string)prop.Attribute("Type");

                var baseType = (string)current.Attribute("BaseType");
                if (string.IsNullOrWhiteSpace(baseType)) break;

                current = FindType(xml, ToShortTypeName(baseType));
            }

            return null;
        }

        /// <summary>
        /// Maps a path such as "Customers/Orders/ShippingAddress" to the type element at its end.
        /// Empty segments are dropped, so leading, trailing or doubled slashes do not matter; any
        /// failure throws rather than returning null.
        /// </summary>
        public static XElement ResolveTypeForPath(XDocument xml, string entityPath)
        {
            var parts = entityPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // A path made only of slashes, or an empty one, leaves no segments.
            if (parts.Length == 0) throw new Exception("Entity path is empty.");

            var topName = parts[0];

            XElement cur = null;

            // 1) EntitySet?
            var set = xml.Descendants().FirstOrDefault(a =>
                a.Name.LocalName == "EntitySet" && string.Equals((string)a.Attribute("Name"), topName, StringComparison.OrdinalIgnoreCase));
            // An EntitySet wins over a Singleton with the same name, since singletons are only
            // searched when no set matches.
            if (set != null)
            {
                var typeFull = (string)set.Attribute("EntityType");
                if (string.IsNullOrWhiteSpace(typeFull))
                    throw new Exception($"EntitySet '{topName}' has no EntityType.");

                cur = FindType(xml, ToShortTypeName(typeFull));
            }
            else
            {
                // 2) Singleton?
                var single = xml.Descendants().FirstOrDefault(a =>
                    a.Name.LocalName == "Singleton" && string.Equals((string)a.Attribute("Name"), topName, StringComparison.OrdinalIgnoreCase));
                if (single == null)
                    throw new Exception($"Root '{topName}' not found as EntitySet or Singleton.");

                var typeFull = (string)single.Attribute("Type");
                if (string.IsNullOrWhiteSpace(typeFull))
                    throw new Exception($"Singleton '{topName}' has no Type.");

                cur = FindType(xml, ToShortTypeName(typeFull));
            }

            // Reached when the set or singleton names a type that FindType cannot locate.
            if (cur is null)
                throw new Exception($"Resolved root '{topName}' type element not found.");

            // walk the rest of the path
            for (int i = 1; i < parts.Length; i++)
            {
                var seg = parts[i];

                // Navigation is tried before structural properties, so a name used by both
                // resolves as navigation, and collection navigations are followed to their element
                // type.
                var nav = ResolveNavTargetFullType(xml, cur, seg);
                if (!string.IsNullOrWhiteSpace(nav))
                {
                    cur = FindType(xml, ToShortTypeName(nav)); // strips ns. or Collection(ns.)
                    if (cur is null) throw new Exception($"Navigation '{seg}' target type '{nav}' not found.");
                    continue;
                }

                var structuralProperty = ResolveStructuralFullType(xml, cur, seg);
                if (!string.IsNullOrWhiteSpace(structuralProperty))
                {
                    // Unlike navigations, collection-valued structural properties cannot be
                    // stepped through.
                    if (structuralProperty.StartsWith("Collection(", StringComparison.Ordinal))
                        throw new Exception($"Cannot navigate into collection property in path '{entityPath}'.");

                    // A primitive such as "Edm.String" shortens to "String", which matches only if
                    // the schema declares a type of that name; otherwise the exception below is
                    // thrown.
                    cur = FindType(xml, ToShortTypeName(structuralProperty));
                    if (cur is null)
                        throw new Exception($"Structural property '{seg}' type '{structuralProperty}' was not found.");
                    continue;
                }

                // The message names the type reached so far, which helps locate the failing
                // segment.
                throw new Exception($"Segment '{seg}' is neither a navigation nor structural property on type '{(string)cur.Attribute("Name")}'.");
            }

            return cur;
        }

        /// <summary>
        /// Lazily yields "Singleton/Path" for each NavigationPropertyBinding under every singleton,
        /// then "Singleton/Nav" for each navigation declared directly on the singleton's type; base
        /// types are not searched and a name found both ways is yielded twice.
        /// </summary>
        public static IEnumerable<string> BuildSingletonRoutedPaths(XDocument xml)
        {
            var singletons = xml.Descendants()
                .Where(a => a.Name.LocalName == "Singleton");

            foreach (var s in singletons)
            {
                var sName = (string)s.Attribute("Name");
                if (string.IsNullOrWhiteSpace(sName)) continue;

                foreach (var path in s.Descendants()
                             .Where(a => a.Name.LocalName == "NavigationPropertyBinding")
                             .Select(a => (string)a.Attribute("Path"))
                             .Where(a => !string.IsNullOrWhiteSpace(a)))
                    yield return $"{sName}/{path}";

                // A missing Type attribute shortens to null, FindType returns null, and the
                // singleton is skipped after its bindings were already yielded.
                var st = FindType(xml, ToShortTypeName((string)s.Attribute("Type")));
                if (st is null) continue;

                foreach (var nav in st.Elements()
                             .Where(a => a.Name.LocalName == "NavigationProperty")
                             .Select(a => (string)a.Attribute("Name"))
                             .Where(a => !string.IsNullOrWhiteSpace(a)))
                    yield return $"{sName}/{nav}";
            }
        }

        /// <summary>
        /// Yields one tuple per collection-valued navigation declared directly on each singleton's
        /// type. Only the inline Type form counts; the Relationship fields carry the element type
        /// name, IsCollection is always true, and a missing Recommendation attribute becomes an
        /// empty string.
        /// </summary>
        public static IEnumerable<(
            string RoutedPath,
            string Singleton,
            string NavName,
            string RelationshipFull,
            string RelationshipShort,
            bool IsCollection,
            string Recommendation
        )> EnumerateSingletonCollectionNavs(XDocument xml)
        {
            foreach (var s in xml.Descendants().Where(a => a.Name.LocalName == "Singleton"))
            {
                var sName = (string)s.Attribute("Name");
                var sType = ToShortTypeName((string)s.Attribute("Type"));
                if (string.IsNullOrWhiteSpace(sName) || string.IsNullOrWhiteSpace(sType)) continue;

                var st = FindType(xml, sType);
                if (st is null) continue;

                foreach (var nav in st.Elements().Where(a => a.Name.LocalName == "NavigationProperty"))
                {
                    var navName = (string)nav.Attribute("Name");
                    var navType = (string)nav.Attribute("Type");
                    if (string.IsNullOrWhiteSpace(navName) || string.IsNullOrWhiteSpace(navType)
                        || !navType.StartsWith("Collection(", StringComparison.Ordinal)) continue;

                    // TrimEnd removes every trailing ')', so "Collection(ns.Item)" gives "ns.Item"
                    // and a short name of "Item".
                    var elementType = navType.Substring("Collection(".Length).TrimEnd(')');

                    yield return (
                        RoutedPath: $"{sName}/{navName}",
                        Singleton: sName,
                        NavName: navName,
                        RelationshipFull: elementType,
                        RelationshipShort: ToShortTypeName(elementType),
                        IsCollection: true,
                        Recommendation: (string)nav.Attribute("Recommendation") ?? string.Empty
                    );
                }
            }
        }

        /// <summary>
        /// Checks a route against EntitySets first, then Singletons. A bare set is always known, a
        /// bare singleton only when allowBareSingleton is true; with more segments, a binding Path
        /// must equal the whole remainder, or the first segment after the root must be a property
        /// or navigation declared directly on the root type.
        /// </summary>
        public static bool IsKnownRoute(XDocument xml, string route, bool allowBareSingleton)
        {
            if (xml is null || string.IsNullOrWhiteSpace(route)) return false;

            var parts = route.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return false;

            string top = parts[0];
            bool hasSub = parts.Length > 1;
            string subranch = hasSub ? parts[1] : string.Empty;
            // Example: "Customers/Orders/Items" gives top "Customers", subranch "Orders" and
            // extendingSubranch "Orders/Items".
            string extendingSubranch = string.Join('/', parts.Skip(1));

            // EntitySet
            var set = xml.Descendants().FirstOrDefault(a => a.Name.LocalName == "EntitySet" && string.Equals((string)a.Attribute("Name"), top, StringComparison.OrdinalIgnoreCase));
            if (set != null)
            {
                if (!hasSub) return true;

                // Binding paths are compared against the full remainder, so multi-segment bindings
                // can match.
                if (set.Descendants().Where(a => a.Name.LocalName == "NavigationPropertyBinding").Select(a => (string)a.Attribute("Path")).Any(a => !string.IsNullOrWhiteSpace(a) && (string.Equals(a, extendingSubranch, StringComparison.OrdinalIgnoreCase)))) return true;

                var type = ToShortTypeName((string)set.Attribute("EntityType"));
                var et = FindType(xml, type);
                if (et != null)
                {
                    var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var p in et.Elements())
                    {
                        var kind = p.Name.LocalName;
                        if (kind == "Property" || kind == "NavigationProperty")
                        {
                            var n = (string)p.Attribute("Name");
                            if (!string.IsNullOrWhiteSpace(n)) names.Add(n);
                        }
                    }
                    // Only the first segment is checked here, so "Customers/Orders/Anything"
                    // passes as long as Orders exists on the type.
                    if (names.Contains(subranch)) return true;
                }
                // A matching entity set ends the check, so a singleton of the same name is never
                // consulted.
                return false;
            }

            // Singleton
            var single = xml.Descendants().FirstOrDefault(a => a.Name.LocalName == "Singleton" && string.Equals((string)a.Attribute("Name"), top, StringComparison.OrdinalIgnoreCase));
            if (single != null)
            {
                // Lets callers decide whether a singleton alone counts as a route.
                if (!hasSub) return allowBareSingleton;

                if (single.Descendants().Where(a => a.Name.LocalName == "NavigationPropertyBinding").Select(a => (string)a.Attribute("Path")).Any(a => !string.IsNullOrWhiteSpace(a) && (string.Equals(a, extendingSubranch, StringComparison.OrdinalIgnoreCase)))) return true;

                var type = ToShortTypeName((string)single.Attribute("Type"));
                var et = FindType(xml, type);
                if (et != null)
                {
                    var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var p in et.Elements())
                    {
                        var kind = p.Name.LocalName;
                        if (kind == "Property" || kind == "NavigationProperty")
                        {
                            var n = (string)p.Attribute("Name");
                            if (!string.IsNullOrWhiteSpace(n)) names.Add(n);
                        }
                    }
                    if (names.Contains(subranch)) return true;
                }
            }

            // Reached when the root is neither a set nor a singleton, or a singleton's sub-route
            // matched nothing.
            return false;
        }

        /// <summary>
        /// Parses the text and compares the root Version attribute exactly with "4.0", so a missing
        /// attribute or "4.01" gives false; malformed XML makes Parse throw.
        /// </summary>
        public static bool IsODataV4(string metadataXml) => string.Equals(XDocument.Parse(metadataXml).Root?.Attribute("Version")?.Value, "4.0", StringComparison.Ordinal);

        /// <summary>
        /// Resolves the path to a type, then looks for the property on it and its base types,
        /// returning the raw Type attribute. It differs from ResolveStructuralFullType in parsing
        /// the text itself and throwing when the property is absent; navigation properties are not
        /// matched.
        /// </summary>
        public static string GetEdmTypeForProperty(string metadataXml, string entityPath, string propertyName)
        {
            string targetProp = propertyName;
            var xml = XDocument.Parse(metadataXml);

            // Resolve EntityType for hte entityPath
            var entityType = ResolveTypeForPath(xml, entityPath);

            // Looking for the propery's type in EntityType and, if needed, in base types
            while (entityType != null)
            {
                // Only Property elements count, so a navigation name here falls through to the
                // exception.
                var prop = entityType.Elements()
                    .FirstOrDefault(a => a.Name.LocalName == "Property"
                                         && string.Equals((string)a.Attribute("Name"), targetProp, StringComparison.OrdinalIgnoreCase));
                if (prop != null)
                    return (string)prop.Attribute("Type"); // property type, may be Collection(...)

                var baseType = (string)entityType.Attribute("BaseType");
                if (string.IsNullOrWhiteSpace(baseType)) break;

                entityType = FindType(xml, ToShortTypeName(baseType));
            }

            // Path errors surface earlier from ResolveTypeForPath with their own messages; this
            // one means the path resolved but the property did not.
            throw new Exception($"Property '{targetProp}' not found on '{entityPath}'.");
        }

        /// <summary>
        /// True when any Schema Namespace starts with "microsoft.graph", which also matches nested
        /// namespaces below it, or when any Namespace element is named exactly that, both ignoring
        /// case.
        /// </summary>
        public static bool IsMicrosoftGraphFromMetadata(XDocument metadataXml) =>
                metadataXml.Descendants().Any(a =>
                                (a.Name.LocalName == "Schema" && ((string)a.Attribute("Namespace"))?.StartsWith("microsoft.graph", StringComparison.OrdinalIgnoreCase) == true)
                                ||
                                (a.Name.LocalName == "Namespace" && string.Equals((string)a.Attribute("Name"), "microsoft.graph", StringComparison.OrdinalIgnoreCase)));
    }
}
