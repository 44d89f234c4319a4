using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// The SftpServer app of a space: on or off, and the folder it serves (None: not set).
    /// </summary>
    [Serializable]
    public sealed class SftpServerFeatureConfiguration : FeatureConfigurationBase
    {
        internal SpaceFeatureToggle @switch;

        internal FSharpOption<string> rootFolder;

        public SftpServerFeatureConfiguration(SpaceFeatureToggle @switch, FSharpOption<string> rootFolder)
        {
            this.@switch = @switch;
            ((FeatureConfigurationBase)this).@switch = @switch;
            this.rootFolder = rootFolder;
        }

        public SpaceFeatureToggle Switch => this.@switch;

        public bool IsEnabled => this.@switch.IsEnabled;

        public FSharpOption<string> RootFolder => this.rootFolder;
        public override HumanReadableDescription ToHumanReadable()
        {
            return new HumanReadableDescription()
                       .Add($$"""SftpServer '{{@switch}}'""")
                       .Add($$"""SftpServer root folder '{{FolderText(rootFolder)}}'""");
        }

        public override HumanReadableDescription ToHumanReadable(FeatureConfigurationBase prevSettings)
        {
            // Throws InvalidCastException for another feature type, as the other configurations do.
            var prev = (SftpServerFeatureConfiguration)prevSettings;
            HumanReadableDescription buffer = new HumanReadableDescription();
            // An unchanged setting adds no line.
            if (!EqualityComparer<SpaceFeatureToggle>.Default.Equals(@switch, prev.@switch)) buffer.Add($$"""SftpServer '{{@switch}}'""");
            if (FolderText(rootFolder) != FolderText(prev.rootFolder)) buffer.Add($$"""SftpServer root folder '{{FolderText(rootFolder)}}'""");
            return buffer;
        }

        private static string FolderText(FSharpOption<string> folder) => folder == null ? string.Empty : folder.Value;
    }
}
