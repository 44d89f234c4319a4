/*
 * Maps each LocationType to the path validator named by the MatchesLocationType attribute on its
 * concrete Location class, falling back to DefaultPathValidator. The map is built once on the
 * first lookup by calling the attribute-based Resolve for each attributed class. Validator
 * instances are therefore created once per location type and then shared.
 */
using Morph.DataDrivers.FileManager.Attributes;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.IO;

namespace Morph.DataDrivers.FileManager
{
    public static class LocationPathValidatorResolver
    {
        // Lazily cached static dictionary for having inexpensive way of resolving attribute
        
        private static readonly Lazy<IReadOnlyDictionary<LocationType, IPathValidator>> Dictionary = new(() =>
        {
            var dict = new Dictionary<LocationType, IPathValidator>();
            var types = typeof(Locations.Location).Assembly.GetTypes().Where(a
                => !a.IsAbstract
                   && !a.IsInterface
                   && typeof(Locations.Location).IsAssignableFrom(a));
            foreach (var type in types)
            {
                var matchesLocationType = type.GetCustomAttributes(typeof(MatchesLocationTypeAttribute), inherit: false)
                    .Cast<MatchesLocationTypeAttribute>()
                    .FirstOrDefault();
                if (matchesLocationType is null)
                {
                    continue;
                }
                // If two classes carry the same LocationType, the one that comes later in GetTypes
                // order overwrites the earlier one.
                dict[matchesLocationType.LocationType] = Resolve(matchesLocationType);
            }
            return dict;
        });
        
        public static IPathValidator Resolve(MatchesLocationTypeAttribute? metadata)
        {
            if (metadata?.PathValidatorType == null)
            {
                return DefaultPathValidator.Instance;
            }
            if (!typeof(IPathValidator).IsAssignableFrom(metadata.PathValidatorType))
            {
                throw new InvalidDataException(
                    $"PathValidatorType '{metadata.PathValidatorType.Name}' does not implement IPathValidator."
                    + $"This is a SolnoLin developer error");
            }
            // A public field named Instance that holds an IPathValidator is reused as a singleton.
            // Otherwise Activator.CreateInstance needs a public parameterless constructor.
            var instanceField = metadata.PathValidatorType.GetField("Instance");
            if (instanceField?.GetValue(null) is IPathValidator staticIfExists)
            {
                return staticIfExists;
            }
            return (IPathValidator)Activator.CreateInstance(metadata.PathValidatorType)!;
        }

        public static IPathValidator Resolve(LocationType locationType)
        {
            // A location type with no attributed class gets the default validator rather than an
            // error.
            if (!Dictionary.Value.TryGetValue(locationType, out var pathValidator))
            {
                return DefaultPathValidator.Instance;
            }
            return pathValidator;
        }
    }
}
