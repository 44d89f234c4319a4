/*
 * Creates location objects by LocationType. On first use it scans the assembly that defines
 * Location for concrete subclasses. For each one it compiles a constructor delegate that passes
 * the shared engine, and keys the delegate by the LocationType that a sample instance reports.
 * CreateLocation looks up the delegate and returns a new instance on each call.
 * DeserializeLocation parses the type from XML before creating and reading the location, and the
 * connector and server-link overloads create a location and then configure it.
 */
using System.Linq.Expressions;

namespace Morph.DataDrivers.FileManager
{
    public class LocationFactory : ILocationFactory
    {
        private readonly FileManagerEngine engine;
        /// <summary>
        /// Built on the first lookup. The default Lazy mode runs the factory under a lock, and an
        /// exception thrown while building is cached and rethrown on later calls.
        /// </summary>
        private readonly Lazy<Dictionary<LocationType, Func<Locations.Location>>> instantiators;

        public LocationFactory(FileManagerEngine engine)
        {
            this.engine = engine ?? throw new ArgumentNullException(nameof(engine));
            instantiators = new Lazy<Dictionary<LocationType, Func<Locations.Location>>>(InitLocationInstantiators);
        }
        
        private Dictionary<LocationType, Func<Locations.Location>> InitLocationInstantiators()
        {
            var types = typeof(Locations.Location).Assembly.GetTypes();
            var instantiators = new Dictionary<LocationType, Func<Locations.Location>>();
            foreach (var type in types)
            {
                if (!type.IsAbstract 
                    && !type.IsInterface 
                    && typeof(Locations.Location).IsAssignableFrom(type))
                {
                    // Only a public constructor taking exactly one FileManagerEngine is accepted.
                    // Any concrete Location without one fails the whole scan.
                    var ctor = type.GetConstructor([typeof(FileManagerEngine)]);
                    if (ctor == null)
                    {
                        throw new ArgumentException($"Location type '{type.Name}' does not contain a public constructor with a signature: {nameof(FileManagerEngine)}");
                    }
                    // The compiled lambda embeds this factory's engine as a constant, so every
                    // instance it creates shares that engine.
                    Func<Locations.Location> lambda = Expression
                        .Lambda<Func<Locations.Location>>(
                            Expression.New(ctor, Expression.Constant(this.engine)))
                        .Compile();
                    // One throwaway instance is constructed per type just to read its
                    // LocationType. Add throws if two types report the same one.
                    var instance = lambda();
                    instantiators.Add(instance.LocationType, lambda);
                }
            }
            return instantiators;
        }
        
        public Locations.ILocation DeserializeLocation(System.Xml.Linq.XElement serializedLocation)
        {
            if (serializedLocation == null)
            {
                throw new ArgumentNullException(nameof(serializedLocation));
            }
            
            var locationTypeAsString = serializedLocation.Attribute("locationType")?.Value;
            // A missing attribute yields null and fails here. Enum.TryParse also accepts numeric
            // text such as "7", which parses even when no member has that value and then fails in
            // CreateLocation instead.
            if (!Enum.TryParse<LocationType>(locationTypeAsString, out var locationType))
            {
                throw new ArgumentException("Unknown LocationType: " + locationTypeAsString);
            }
            var location = CreateLocation(locationType);
            location.Read(serializedLocation);
            return location;
        }
        
        public Locations.ILocation CreateLocation(LocationType locationType)
        {
            if (!instantiators.Value.TryGetValue(locationType, out var instantiator))
            {
                throw new ArgumentException($"Type for '{locationType}' is missing");
            }
            return instantiator();
        }
        
        public Locations.ILocation CreateLocation(LocationType locationType, Morph.CSContracts.DataConnectors.DataConnectorBase connector)
        {
            if (connector == null)
            {
                throw new ArgumentNullException(nameof(connector));
            }
            
            // A fresh instance is created first and is rejected afterwards if it cannot take a
            // connector.
            var location = CreateLocation(locationType);
            if (location is not Locations.ILocationWithDataConnector locationWithDataConnector)
            {
                throw new ArgumentException($"Passed location of type '{locationType}' does not support connectors");
            }
            locationWithDataConnector.UseConnector(connector);
            return location;
        }
        
        public Locations.ServerLinkLocation CreateServerLinkLocation(
            FileManagerEngine.ServerLinkProvider serverLinkProvider,
            MorphServer.IServerConnectionProvider connectionProvider)
        {
            if (CreateLocation(LocationType.ServerLink) is not Locations.ServerLinkLocation serverLinkLocation)
            {
                throw new ArgumentException($"Passed location of type '{LocationType.ServerLink}' does not support custom SL");
            }
            // The provider is called once here to get the current server link. A null result
            // aborts creation before the location is configured.
            var serverLink = serverLinkProvider()
                ?? throw new ArgumentException("Successfully created existing Server Link as the location cannot work without existing Server Link");
            serverLinkLocation.UseServerLinkProvider(serverLinkProvider, connectionProvider);
            serverLinkLocation.SetOriginalServerLink(serverLink);
            return serverLinkLocation;
        }
    }
}
