/*
 * GetDataContext returns the identities context as an object, which callers must cast.
 */
namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public interface IIdentitiesDataContextResolver
    {
        object GetDataContext();
    }
}
