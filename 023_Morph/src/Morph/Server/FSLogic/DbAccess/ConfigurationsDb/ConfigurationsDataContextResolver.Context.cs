using FSharp.Data.Sql.Runtime;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb;

public partial class ConfigurationsDataContextResolver
{
    public ConfigurationsDataContextResolver(string sqlFilePath)
    {
        this.sqlFilePath = sqlFilePath;
    }

    /// <summary>A data context over the SQLite file of the configurations store.</summary>
    public object GetDataContext() => new SqlDataContext("Data Source=" + this.sqlFilePath);
}
