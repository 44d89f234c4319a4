/*
 * A partial class implementing ICustomApiServerDataContextResolver that keeps a sqlFilePath
 * string.
 */
using System;

namespace Morph.Server.FSLogic.DbAccess.CustomApiServerDb;

[Serializable]
public partial class CustomApiServerDataContextResolver : ICustomApiServerDataContextResolver
{
    internal string sqlFilePath;
}
