using System;

namespace Morph.Server.FSLogic
{
    /// <summary>
    /// A feature a space can have switched on. Cases have no payload; equality follows the case, as
    /// the F# union gives it.
    /// </summary>
    [Serializable]
    public sealed class SpaceFeatureType : IEquatable<SpaceFeatureType>
    {
        public static class Tags
        {
            public const int DataCatalog = 0;
            public const int ApiServer = 1;
            public const int WebPages = 2;
            public const int SpaceTasks = 3;
            public const int WebFiles = 4;
            public const int SftpServer = 5;
            public const int WebAutomation = 6;
        }

        private static readonly string[] Names =
            { "DataCatalog", "ApiServer", "WebPages", "SpaceTasks", "WebFiles", "SftpServer", "WebAutomation" };

        private static readonly SpaceFeatureType _unique_DataCatalog = new SpaceFeatureType(Tags.DataCatalog);
        private static readonly SpaceFeatureType _unique_ApiServer = new SpaceFeatureType(Tags.ApiServer);
        private static readonly SpaceFeatureType _unique_WebPages = new SpaceFeatureType(Tags.WebPages);
        private static readonly SpaceFeatureType _unique_SpaceTasks = new SpaceFeatureType(Tags.SpaceTasks);
        private static readonly SpaceFeatureType _unique_WebFiles = new SpaceFeatureType(Tags.WebFiles);
        private static readonly SpaceFeatureType _unique_SftpServer = new SpaceFeatureType(Tags.SftpServer);
        private static readonly SpaceFeatureType _unique_WebAutomation = new SpaceFeatureType(Tags.WebAutomation);

        private SpaceFeatureType(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public static SpaceFeatureType DataCatalog => _unique_DataCatalog;
        public static SpaceFeatureType ApiServer => _unique_ApiServer;
        public static SpaceFeatureType WebPages => _unique_WebPages;
        public static SpaceFeatureType SpaceTasks => _unique_SpaceTasks;
        public static SpaceFeatureType WebFiles => _unique_WebFiles;
        public static SpaceFeatureType SftpServer => _unique_SftpServer;
        public static SpaceFeatureType WebAutomation => _unique_WebAutomation;

        public bool IsDataCatalog => Tag == Tags.DataCatalog;
        public bool IsApiServer => Tag == Tags.ApiServer;
        public bool IsWebPages => Tag == Tags.WebPages;
        public bool IsSpaceTasks => Tag == Tags.SpaceTasks;
        public bool IsWebFiles => Tag == Tags.WebFiles;
        public bool IsSftpServer => Tag == Tags.SftpServer;
        public bool IsWebAutomation => Tag == Tags.WebAutomation;

        public bool Equals(SpaceFeatureType other) => other != null && other.Tag == Tag;

        public override bool Equals(object obj) => obj is SpaceFeatureType other && Equals(other);

        public override int GetHashCode() => Tag;

        public override string ToString() => Names[Tag];
    }
}
