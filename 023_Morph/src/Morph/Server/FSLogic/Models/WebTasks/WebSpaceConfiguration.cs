using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// The web space settings a user gives: its name, its slug and a third text. The static
    /// fields are set by App.Connectors.WebSpaceConfigurationDefaults.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceConfiguration
    {
        internal static int version;
        internal static int InitStage;
        internal static WebSpaceConfiguration failSafeValue;

        public WebSpaceConfiguration(string name, string slug, string description)
        {
            this.Name = name;
            this.Slug = slug;
            this.Description = description;
        }

        public string Name { get; }

        public string Slug { get; }

        public string Description { get; }
    }
}
