/*
 * A partial class implementing IConfigurationsDataContextResolver that keeps a sqlFilePath string.
 */
using System;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb;

[Serializable]
public partial class ConfigurationsDataContextResolver : IConfigurationsDataContextResolver
{
    internal string sqlFilePath;
}
