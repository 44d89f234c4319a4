using System;


namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// A container that holds information about connectors that connect to the resources in current space.
    /// </summary>
    [Serializable]
    public class ServerCrossLinks
    {
        // ReSharper disable once InconsistentNaming
        internal string[] byRepositoryPath;
    }
}
