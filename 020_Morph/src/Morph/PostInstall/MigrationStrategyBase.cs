using System;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.PostInstall
{
    /// <summary>
    /// One step of a settings migration: converts a settings tree of version - 1 into one of
    /// <see cref="Version"/>. A strategy named MigrateToV&lt;n&gt;Strategy converts into version n.
    /// </summary>
    [Serializable]
    public abstract class MigrationStrategyBase
    {
        internal int version;

        protected MigrationStrategyBase()
        {
            var match = Regex.Match(GetType().Name, @"V(\d+)");
            if (!match.Success)
                throw new InvalidOperationException($"{GetType().Name} names no version (MigrateToV<n>Strategy).");
            version = int.Parse(match.Groups[1].Value);
        }

        /// <summary>
        /// Ok with the converted tree, or Error with why the step failed.
        /// </summary>
        public abstract FSharpResult<XElement, string> Convert(MigrationLogger logger, XElement settingsRoot);
    }
}
