using System;
using System.Collections.ObjectModel;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// Which locations a space may use: any, or only the saved list.
    /// </summary>
    public enum LocationsRestrictions
    {
        AllLocations = 0,
        SavedList = 1,
    }

    /// <summary>
    /// The locations saved on a space, and whether the space is limited to them.
    /// </summary>
    [Serializable]
    public class LocationsCollection : Collection<LocationBase>
    {
        public LocationsRestrictions LocationsRestrictions { get; set; }
    }
}
