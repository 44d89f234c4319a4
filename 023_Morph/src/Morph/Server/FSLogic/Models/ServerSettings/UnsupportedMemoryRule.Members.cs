using System;

namespace Morph.Server.FSLogic.Models.ServerSettings
{
    /// <summary>
    /// A rule of a kind this server does not know: never enabled, so it never triggers.
    /// </summary>
    public sealed partial class UnsupportedMemoryRule
    {
        public UnsupportedMemoryRule(System.Xml.Linq.XElement xElem)
        {
            this.xElem = xElem ?? throw new ArgumentNullException(nameof(xElem));
        }

        public override string RuleId => this.xElem.Name.LocalName;

        public override bool Enabled => false;

        public override MemorySize Threshold => MemorySize.NewGigaBytes(0);

        /// <summary>No memory reading goes above it, so the rule never activates.</summary>
        public override ulong ActivationThresholdBytes => ulong.MaxValue;

        public override ulong DeActivationThresholdBytes => 0;

        public override string HumanReadable => "Unsupported memory rule " + this.xElem.Name.LocalName;

        /// <summary>The rule's XML as read, to write it back unchanged.</summary>
        public System.Xml.Linq.XElement XElem => this.xElem;
    }
}
