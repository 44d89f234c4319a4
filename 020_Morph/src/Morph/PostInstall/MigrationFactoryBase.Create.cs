using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;

namespace Morph.PostInstall
{
    public abstract partial class MigrationFactoryBase
    {
        /// <summary>
        /// Converts documents whose root is rootName up to activeVersion with the given steps, each
        /// under the version it converts into; the migration is logged in configFolderPath.
        /// </summary>
        protected MigrationFactoryBase(string rootName, string configFolderPath, int activeVersion, IEnumerable<MigrationStrategyBase> strategies)
        {
            this.rootName = rootName;
            this.activeVersion = activeVersion;
            migrationLoggerFactory = new FunctionClosures.MigrationClosures.LoggerFactory(configFolderPath);
            converters = MapModule.OfSeq(strategies.Select(FunctionClosures.MigrationClosures.VersionTupler.Instance.Invoke));
        }
    }
}
