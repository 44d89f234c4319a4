/*
 * Supplies a data context typed only as object, so callers must cast it.
 */
namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb;

public interface IConfigurationsDataContextResolver
{
    object GetDataContext();
}
