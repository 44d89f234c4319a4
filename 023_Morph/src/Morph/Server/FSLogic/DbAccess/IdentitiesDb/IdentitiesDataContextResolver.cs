using FSharp.Data.Sql.Runtime;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The data context of the identities store: the SQLite file it lives in, its tables made by
    /// <see cref="IdentitiesDbSchema"/>.
    /// </summary>
    public sealed class IdentitiesDataContextResolver : IIdentitiesDataContextResolver
    {
        private readonly string sqlFilePath;

        public IdentitiesDataContextResolver(string sqlFilePath)
        {
            this.sqlFilePath = sqlFilePath;
        }

        public object GetDataContext() => new SqlDataContext("Data Source=" + this.sqlFilePath);
    }
}
