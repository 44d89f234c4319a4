using FSharp.Data.Sql.Runtime;

namespace Morph.Server.FSLogic.DbAccess.CustomApiServerDb;

public partial class CustomApiServerDataContextResolver
{
    public CustomApiServerDataContextResolver(string sqlFilePath)
    {
        this.sqlFilePath = sqlFilePath;
    }

    /// <summary>A data context over the SQLite file of the custom API server store.</summary>
    public object GetDataContext() => new SqlDataContext("Data Source=" + this.sqlFilePath);
}
