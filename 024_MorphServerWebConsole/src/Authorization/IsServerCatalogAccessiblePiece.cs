/*
 * Treats a space's catalog as reachable only when a space is given and its data catalog feature is
 * enabled. A null space returns false instead of throwing.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Authorization
{
    public class IsServerCatalogAccessiblePiece : IIsServerCatalogAccessiblePiece
    {
        public bool Evaluate(IServerSpace? serverSpace)
        {
            if (serverSpace == null)
            {
                return false;
            }

            if (!serverSpace.SpaceFeatures.DataCatalog.IsEnabled)
            {
                return false;
            }

            return true;
        }
    }
}
