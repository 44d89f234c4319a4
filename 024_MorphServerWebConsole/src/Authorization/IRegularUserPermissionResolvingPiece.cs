/*
 * Checks a regular user's catalog permissions and advanced space license within a given space,
 * asynchronously.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Authorization
{
    public interface IRegularUserPermissionResolvingPiece
    {
        /// <summary>
        /// catalogEntityType is an F# option, so None may be passed.
        /// </summary>
        Task<bool> HasPermissionAsync(IServerSpace serverSpace, CatalogPermission catalogPermission, FSharpOption<CatalogEntityType> catalogEntityType);

        Task<bool> HasAdvancedSpaceLicenseAsync(IServerSpace serverSpace);
    }
}
