using System;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The kind of an identity provider, as the F# union of nullary cases shows itself to C#. It is
    /// written to the credentials XML as the attribute named by <see cref="xmlAttributeName"/>.
    /// </summary>
    [Serializable]
    public sealed class IdPType : IEquatable<IdPType>
    {
        /// <summary>Name of the XML attribute (set by App.Connectors.IdPTypeSettings).</summary>
        internal static string xmlAttributeName = "Type";

        /// <summary>How far the static initializer has got (set by App.Connectors.IdPTypeSettings).</summary>
        internal static int InitStage;

        public static class Tags
        {
            public const int Unknown = 0;
            public const int IntIdPPwd = 1;
            public const int ADSeamless = 2;
            public const int OpenId = 3;
            public const int Entra = 4;
            public const int RescueLogin = 5;
            public const int Anonymous = 6;
            public const int LegacySpacePwd = 7;
            public const int AdministratorDebug = 8;
        }

        private static readonly string[] Names = { "Unknown", "IntIdPPwd", "ADSeamless", "OpenId", "Entra", "RescueLogin", "Anonymous", "LegacySpacePwd", "AdministratorDebug" };

        private IdPType(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static IdPType Unknown { get; } = new IdPType(Tags.Unknown);
        public static IdPType IntIdPPwd { get; } = new IdPType(Tags.IntIdPPwd);
        public static IdPType ADSeamless { get; } = new IdPType(Tags.ADSeamless);
        public static IdPType OpenId { get; } = new IdPType(Tags.OpenId);
        public static IdPType Entra { get; } = new IdPType(Tags.Entra);
        public static IdPType RescueLogin { get; } = new IdPType(Tags.RescueLogin);
        public static IdPType Anonymous { get; } = new IdPType(Tags.Anonymous);
        public static IdPType LegacySpacePwd { get; } = new IdPType(Tags.LegacySpacePwd);
        public static IdPType AdministratorDebug { get; } = new IdPType(Tags.AdministratorDebug);

        public bool IsUnknown => this.Tag == Tags.Unknown;
        public bool IsIntIdPPwd => this.Tag == Tags.IntIdPPwd;
        public bool IsADSeamless => this.Tag == Tags.ADSeamless;
        public bool IsOpenId => this.Tag == Tags.OpenId;
        public bool IsEntra => this.Tag == Tags.Entra;
        public bool IsRescueLogin => this.Tag == Tags.RescueLogin;
        public bool IsAnonymous => this.Tag == Tags.Anonymous;
        public bool IsLegacySpacePwd => this.Tag == Tags.LegacySpacePwd;
        public bool IsAdministratorDebug => this.Tag == Tags.AdministratorDebug;

        public static IdPType FromString(string name)
        {
            var index = Array.FindIndex(Names, x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? Unknown : new IdPType(index);
        }

        public void ToXml(XElement xElement)
        {
            xElement.Add(new XAttribute(xmlAttributeName, this.ToString()));
        }

        /// <summary>Reads the kind written by <see cref="ToXml"/>; a missing attribute gives Unknown.</summary>
        public static IdPType NewFromXml(XElement xElement)
        {
            var attribute = xElement.Attribute(xmlAttributeName);
            return attribute == null ? Unknown : FromString(attribute.Value);
        }

        public bool Equals(IdPType other) => other is not null && other.Tag == this.Tag;

        public override bool Equals(object obj) => this.Equals(obj as IdPType);

        public override int GetHashCode() => this.Tag;

        public override string ToString() => Names[this.Tag];
    }
}
