using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Morph.Scheduler;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Helpers;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// A concurrent dictionary that can be regarded as immutable in its initial state.
    /// </summary>
    /// <typeparam name="TElement">Element stored in the collection.</typeparam>
    /// <typeparam name="TCollection">Collection on which a set of modifiers are exposed (Add, Remove).</typeparam>
    public abstract class ImmutableDictionaryCollection<TElement, TCollection> where TElement : IHasSpaceName
    {
        /// <summary>
        /// Every change goes through New, so the current instance is never modified. Callers have
        /// to keep the returned collection.
        /// </summary>
        protected abstract TCollection New(List<TElement> elements);

        /// <summary>
        /// Gets the Space instance by its name (case insensitive).
        /// </summary>
        /// <param name="spaceName">The Space name.</param>
        public FSharpOption<TElement> TryGetBySpaceName(string spaceName)
        {
            // Keys are stored normalized, so lookups have to normalize the name the same way to
            // find a match.
            return _dictBySpaceNameNormalized
                .TryGetValueOption(SpaceBaseHelper.NormalizeName(spaceName));
        }

        /// <summary>
        /// The underlying dictionary.
        /// </summary>
        protected ConcurrentDictionary<string, TElement> _dictBySpaceNameNormalized = new();


        /// <summary>
        /// Instantiates an empty immutable collection.
        /// </summary>
        public ImmutableDictionaryCollection()
        {
        }

        /// <summary>
        /// Instantiates an immutable Space collection.
        /// </summary>
        /// <param name="modules">Spaces to include.</param>
        public ImmutableDictionaryCollection(IEnumerable<TElement> modules) : this()
        {
            if (modules == null) throw new ArgumentNullException(nameof(modules));
            // ToDictionary throws if two elements normalize to the same name, so duplicate spaces
            // are rejected when the collection is built.
            _dictBySpaceNameNormalized = new ConcurrentDictionary<string, TElement>(
                modules.ToDictionary(
                    x => SpaceBaseHelper.NormalizeName(x.SpaceName),
                    x => x
                    )
                );
        }

        /// <summary>
        /// Adds or updates an element to the collection.
        /// </summary>
        /// <param name="element">The element instance.</param>
        public TCollection AddOrUpdate(TElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            var spaceNameNormalized = SpaceBaseHelper.NormalizeName(element.SpaceName);

            // Any element under the same normalized name is left out and the new one is appended.
            // The result holds exactly one entry for that name.
            var newSpaceList = _dictBySpaceNameNormalized
                .Where(x => x.Key != spaceNameNormalized)
                .Select(x => x.Value)
                .ToList();

            newSpaceList.Add(element);

            return New(newSpaceList);
        }

        /// <summary>
        /// Removes a space.
        /// </summary>
        /// <param name="spaceName">The space name.</param>
        public TCollection TryRemove(string spaceName)
        {
            var spaceNameNormalized = SpaceBaseHelper.NormalizeName(spaceName);
            var newSpaceList = _dictBySpaceNameNormalized
                .Where(x => x.Key != spaceNameNormalized)
                .Select(x => x.Value)
                .ToList();
            // If no element has that name, an equal copy is still returned rather than the same
            // instance.
            return New(newSpaceList);
        }

        /// <summary>
        /// Get all elements.
        /// </summary>
        public TElement[] GetAll()
        {
            return _dictBySpaceNameNormalized
                .Select(x => x.Value)
                .ToArray();
        }
    }

    /// <summary>
    /// A immutable class collection -- used to cache
    /// for instance a Space modules and the like.
    /// </summary>
    /// <typeparam name="TElement">Element stored in the collection.</typeparam>
    public class ImmutableDictionaryCollection<TElement>
        : ImmutableDictionaryCollection<TElement, ImmutableDictionaryCollection<TElement>>
            where TElement : IHasSpaceName
    {
        /// <summary>
        /// The parameterless constructor goes through the list-based constructor with an empty
        /// array, which gives an empty collection.
        /// </summary>
        public ImmutableDictionaryCollection() : base(new TElement[] { })
        {
        }

        public ImmutableDictionaryCollection(IEnumerable<TElement> modules) : base(modules)
        {
        }

        protected override ImmutableDictionaryCollection<TElement> New(List<TElement> elements)
        {
            return new ImmutableDictionaryCollection<TElement>(elements);
        }
    }
}
