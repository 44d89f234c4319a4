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

        /// <summary>The other spaces that share this space's repository file (the space and dashboard views show them).</summary>
        public string[] ByRepositoryPath => byRepositoryPath;
    }
}
