/*
 * Indexes spaces by their normalized name in a case-insensitive dictionary and looks them up by a
 * raw name, which is normalized before the search.
 */
using Morph.Engine;
using Morph.Scheduler;
using System;
using System.Collections.Generic;

namespace Morph.Launcher
{
    class LauncherSpacesCollection
    {
        Dictionary<string, SpaceBase<JobBase>> _spacesCollection = new Dictionary<string, SpaceBase<JobBase>>(StringComparer.OrdinalIgnoreCase);

        public LauncherSpacesCollection()
            : base()
        {
        }

        public LauncherSpacesCollection(IEnumerable<SpaceBase<JobBase>> spaces) : this()
        {
            if (spaces == null)
                throw new ArgumentNullException(nameof(spaces));
            foreach (SpaceBase<JobBase> space in spaces)
                _spacesCollection[space.NameNormalized] = space;
        }

        public SpaceBase<JobBase> GetByName(string spaceName)
        {
            if (spaceName == null)
                throw new ArgumentNullException(nameof(spaceName));
            SpaceBase<JobBase> space;
            // The key is normalized with SpaceBaseHelper; a name with no match throws instead of
            // returning null.
            if (_spacesCollection.TryGetValue(SpaceBaseHelper.NormalizeName(spaceName), out space))
                return space;
            throw new Exception("Space with name '" + spaceName + "' not found.");
        }
    }
}
