/*
 * Decides whether a given space's server catalog is accessible.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Authorization
{
    public interface IIsServerCatalogAccessiblePiece
    {
        bool Evaluate(IServerSpace serverSpace);
    }
}
