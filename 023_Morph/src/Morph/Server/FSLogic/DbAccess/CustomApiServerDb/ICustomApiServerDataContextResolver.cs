/*
 * GetDataContext returns an untyped object, which callers cast to the concrete context.
 */
namespace Morph.Server.FSLogic.DbAccess.CustomApiServerDb;

public interface ICustomApiServerDataContextResolver
{
    object GetDataContext();
}
