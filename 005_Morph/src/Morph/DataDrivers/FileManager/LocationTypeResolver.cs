/*
 * Maps connector runtime types to the LocationType of the location class that accepts them. The
 * static constructor pairs each concrete LocationWithDataConnector subclass with its connector
 * type and rejects duplicates on either side. It then extends the map to concrete connector
 * subclasses from the contracts assembly, so later lookups are plain dictionary reads by exact
 * type. Any exception from the constructor surfaces as TypeInitializationException on every later
 * use of the class.
 */
namespace Morph.DataDrivers.FileManager
{
    /// <summary>
    /// Allows to lookup a matching Location type for any given connector
    /// </summary>
    public static class LocationTypeResolver
    {
        private static readonly Dictionary<Type, LocationType> mappingTypeToLocationType;

        static LocationTypeResolver()
        {
            // A class without MatchesLocationType gets the enum's default value here, so two such
            // classes count as a duplicated LocationType.
            var locationTypes =
                typeof(Locations.LocationWithDataConnector<>).Assembly.GetTypes()
                    .Where(a => !a.IsAbstract
                                && FindConnectorType(a, 0) != null)
                    .Select(a =>
                        new Tuple<LocationType, Type>(
                            a.GetCustomAttributes(typeof(Attributes.MatchesLocationTypeAttribute), false)
                                .Cast<Attributes.MatchesLocationTypeAttribute>()
                                .Select(a => a.LocationType)
                                .FirstOrDefault(),
                            FindConnectorType(a, 0)))
                    .ToList();
            var duplicatedLocationTypes =
                locationTypes.GroupBy(a => a.Item1)
                    .Where(a => a.Count() > 1);
            if (duplicatedLocationTypes.Any())
            {
                throw new Exception("Duplicated LocationType");
            }
            var duplicatedBaseConnectorTypes =
                locationTypes.GroupBy(a => a.Item2)
                    .Where(a => a.Count() > 1);
            if (duplicatedBaseConnectorTypes.Any())
            {
                throw new Exception("Duplicated DataConnectorBase");
            }
            var connectorsCoveredByFileManager =
                typeof(Morph.CSContracts.DataConnectors.DataConnectorBase).Assembly.GetTypes()
                    .Where(a => !a.IsAbstract
                                && typeof(Morph.CSContracts.DataConnectors.DataConnectorBase).IsAssignableFrom(a))
                .ToList();
           
            mappingTypeToLocationType = [];
            // Connector types that a location claims directly are left out of the subclass pass,
            // so a registration made through a base connector never overwrites them.
            var exactConnectorTypes = locationTypes.Select(a => a.Item2).ToHashSet();
            foreach (var locationType in locationTypes)
            {
                mappingTypeToLocationType[locationType.Item2] = locationType.Item1;
                foreach (var matchingConnectorType in connectorsCoveredByFileManager
                    .Where(a => a != locationType.Item2 && !exactConnectorTypes.Contains(a) && locationType.Item2.IsAssignableFrom(a))
                    .ToList())
                {
                    // Example: location L1 uses connector A, L2 uses B, which derives from A, and
                    // concrete C derives from B. C matches both and throws, because LocationTypes
                    // are already unique after the duplicate check.
                    if (mappingTypeToLocationType.TryGetValue(matchingConnectorType, out var existingLocationType))
                    {
                        if (existingLocationType != locationType.Item1)
                        {
                            throw new Exception($"""
                                                ConflictingLocationTypeAssociation: Connector type '{matchingConnectorType.Name}'
                                                is non-ambiguously associated with at least two ILocationType instances.
                                                This is most likely a SolnoLin developer error.
                                                """);
                        }
                        continue;
                    }
                    mappingTypeToLocationType[matchingConnectorType] = locationType.Item1;
                }
            }
        }

        public static LocationType? GetMatchingLocationTypeFor(Morph.CSContracts.DataConnectors.DataConnectorBase connectorBase)
        {
            var type = connectorBase.GetType();
            // The lookup uses the exact runtime type. A connector subclass that is not in the map,
            // such as one outside the contracts assembly that is not itself a location's connector
            // type, returns null.
            if (!mappingTypeToLocationType.TryGetValue(type, out var locationType))
            {
                return null;
            }
            return locationType;
        }

        public static bool CanBeUsedAsRemoteFileSource(Morph.CSContracts.DataConnectors.DataConnectorBase connectorBase)
        {
            // The MorphServerDataConnector test uses a type pattern, so its subclasses are
            // excluded too.
            return GetMatchingLocationTypeFor(connectorBase) != null
                   && connectorBase is not Morph.CSContracts.DataConnectors.MorphServerDataConnector;
        }

        internal static Type? FindConnectorType(Type locationType, int level)
        {
            // Stops at the root of the hierarchy, or after 21 base types have been checked, and
            // returns null.
            if (locationType.BaseType == null || level > 20)
            {
                return null;
            }

            // Example: AmazonS3Location's direct base is
            // LocationWithDataConnector<AmazonS3CompatibleDataConnector>, so level 0 returns
            // AmazonS3CompatibleDataConnector.
            if (locationType.BaseType.IsGenericType
                && locationType.BaseType.GetGenericTypeDefinition() ==
                typeof(Locations.LocationWithDataConnector<>))
            {
                // This is it, the generic base location type. Now as we know it - what is there in the connector parameter?
                return locationType.BaseType.GetGenericArguments()[0];
            }

            return FindConnectorType(locationType.BaseType, level + 1);
        }
    }
}
