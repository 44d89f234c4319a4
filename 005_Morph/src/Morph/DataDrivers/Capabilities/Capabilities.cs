/*
 * Builds a lookup from concrete data connector types to the LocationType of the location class
 * that wraps them, then answers queries against it. The lookup is built once, on first use of
 * Capabilities. The static constructor reflects over the assembly defining
 * LocationWithDataConnector<> to pair location classes with their connector type argument. It then
 * reflects over the assembly of DataConnectorBase to extend each pair to the connector's
 * subclasses. GetMatchingLocationTypeFor reads the finished index, and CanBeUsedAsRemoteFileSource
 * builds on it.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Attributes;
using Morph.DataDrivers.FileManager.Locations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Capabilities
{
    public static class Capabilities
    {
        /// <summary>
        /// Dictionary that maps <see cref="DataConnectorBase"/> types to corresponding <see cref="LocationType"/>.
        /// </summary>
        private static readonly Dictionary<Type,LocationType> _connectorSourcesIndex;

        static Capabilities()
        {

            // Each pair is the type's first MatchesLocationTypeAttribute value and the T of the
            // LocationWithDataConnector<T> it derives from; without the attribute, the default
            // LocationType is used. Abstract types and types without such a base are dropped.
            List<(LocationType,Type)> locationWithDataConnectors = typeof(LocationWithDataConnector<>)
                                                                     .Assembly
                                                                     .GetTypes()
                                                                     .Where(type => !type.IsAbstract && (GetLocationWithDataConnectorType(type,0) is not null))
                                                                     .Select(type => (type.GetCustomAttributes(typeof(MatchesLocationTypeAttribute),false)
                                                                                     .Cast<MatchesLocationTypeAttribute>()
                                                                                     .Select(attribute => attribute.LocationType)
                                                                                     .FirstOrDefault(),GetLocationWithDataConnectorType(type,0)))
                                                                    .ToList();

            // Because this runs in a static constructor, the exception surfaces as a
            // TypeInitializationException on first use of the class. Two location classes that
            // both lack the attribute get the same default value and fail here.
            if ((from pair in locationWithDataConnectors
                 group pair by pair.Item1 into g
                 where g.Count() > 1
                 select g).Any())
            {
                throw new Exception("Can't execute data connector based capability mapping, as LocationType is not unique");
            }

            // Each connector type may also back only one location class.
            if ((from pair in locationWithDataConnectors
                 group pair by pair.Item2
                 into g
                 where g.Count() > 1
                 select g).Any())
            {
                throw new Exception("Can't execute data connector based capability mapping, as connector type is not unique");
            }

            // Only concrete classes from the assembly of DataConnectorBase are candidates for
            // inheriting a root's mapping.
            List<Type> dataConnectors = typeof(DataConnectorBase)
                                          .Assembly
                                          .GetTypes()
                                          .Where(type => (!type.IsAbstract) && typeof(DataConnectorBase).IsAssignableFrom(type))
                                          .ToList();

            _connectorSourcesIndex = new Dictionary<Type,LocationType>();

            foreach ((LocationType locationType, Type rootConnectorType) in locationWithDataConnectors)
            {
                _connectorSourcesIndex[rootConnectorType] = locationType;

                // Example: if a location class derives from LocationWithDataConnector<X> and a
                // concrete Y derives from X, both X and Y map to that location's LocationType.
                foreach (Type connectorType in (from connector in dataConnectors
                                                where connector != rootConnectorType && rootConnectorType.IsAssignableFrom(connector)
                                                select connector).ToList())
                {
                    // A connector under two roots (Y deriving from X2, which derives from X1)
                    // keeps its first mapping; a different LocationType from the other root
                    // throws.
                    if (_connectorSourcesIndex.TryGetValue(connectorType,out LocationType locType))
                    {
                        if (locType != locationType)
                        {
                            throw new Exception("Connector type : " + connectorType.Name + " is already asigned to a different location type");
                        }
                    }
                    else
                    {
                        _connectorSourcesIndex[connectorType] = locationType;
                    }
                }

            }
        }

        /// <summary>
        /// Resolve a location type when only given the connector type.
        /// </summary>
        /// <param name="connectorBase"></param>
        /// <returns></returns>
        public static LocationType? GetMatchingLocationTypeFor(DataConnectorBase connectorBase)
        {
            // Lookup uses the exact runtime type, so a connector type missing from the index
            // yields null rather than a base class's entry.
            if (!_connectorSourcesIndex.TryGetValue(connectorBase.GetType(),out LocationType locType))
            {
                return null;
            }
            return locType;
        }

        public static bool CanBeUsedAsRemoteFileSource(DataConnectorBase connectorBase)
        {
            if (!GetMatchingLocationTypeFor(connectorBase).HasValue)
            {
                return false;
            }
            // The is test also rejects subclasses of MorphServerDataConnector, even when they have
            // a location type.
            if (connectorBase is MorphServerDataConnector)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Find the connector type by searching the attribute in the type's parents.
        /// Max depth : 20, if reached, the search ends and returns null.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        internal static Type GetLocationWithDataConnectorType(Type type,int depth)
        {
            if ((type.BaseType is null) || (depth > 20))
            {
                return null;
            }
            // Example: for A : B and B : LocationWithDataConnector<C>, the call with A at depth 0
            // sees B, recurses with B at depth 1, then finds the generic base and returns C.
            if (type.BaseType.IsGenericType && (type.BaseType.GetGenericTypeDefinition() == typeof(LocationWithDataConnector<>)))
            {
                return type.BaseType.GetGenericArguments()[0];
            }
            return GetLocationWithDataConnectorType(type.BaseType,depth + 1);
        }




    }
}
