/*
 * Answers two questions: whether regular users of a space may perform a catalog action, and
 * whether the space holds an advanced license. The permissions for seeing and running return true
 * without further checks. Create, edit and delete depend on two things: the space's regular-users
 * access mode, and whether the target entity type can be computed. The license check asks the
 * tokenized license service, and both an error and a negative answer map to false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;

namespace Morph.Server.WebConsole.Authorization
{
    public class RegularUserPermissionResolvingPiece : IRegularUserPermissionResolvingPiece
    {
        private readonly ITokenizedSpaceLicensesService _tokenizedSpaceLicensesService;
        private readonly IEventBusPipe<RegularUserPermissionResolvingPiece> _eventBusPipe;

        public RegularUserPermissionResolvingPiece(ITokenizedSpaceLicensesService tokenizedSpaceLicensesService, IEventBusPipe<RegularUserPermissionResolvingPiece> eventBusPipe)
        {
            _tokenizedSpaceLicensesService = tokenizedSpaceLicensesService;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// A null space throws ArgumentNullException before the permission is examined.
        /// </summary>
        public async Task<bool> HasPermissionAsync(IServerSpace? serverSpace, CatalogPermission catalogPermission, FSharpOption<Morph.Server.BusinessLogic.Catalog.CatalogEntityType> catalogEntityType)
        {
            if (serverSpace == null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            switch (catalogPermission)
            {
                case CatalogPermission.EditData:
                case CatalogPermission.DeleteData:
                case CatalogPermission.CreateData:
                    {
                        // CRUD actions need a concrete entity type. A None option is treated as a
                        // configuration error and throws rather than returning false.
                        if (OptionExt.IsNone(catalogEntityType))
                        {
                            Debug(
                                $"RegularUserPermission {catalogPermission} error: Space {serverSpace.Name}: Wrong configuration: Catalog CRUD action without catalog entity");
                            throw new Exception(
                                "Catalog CRUD action without catalog entity: item missing or type is unknown");
                        }

                        var mode = serverSpace.SpaceSecurity.ConsumerSpaceRegularUsersAccessMode;
                        // ReadOnly mode refuses every CRUD action, whatever the entity type.
                        if (mode.IsReadOnly)
                        {
                            Debug(
                                $"RegularUserPermission {catalogPermission} error: Space {serverSpace.Name}: is OK, but RegularUsersAccessMode is ReadOnly.");
                            return false;
                        }

                        // In this mode only static items are writable. An entity type for which
                        // CanBeComputed is false returns true, and one that can be computed
                        // returns false.
                        if (mode.IsReadNStaticItemsCUD)
                        {
                            var canBeComputed = CatalogItemHelper.CanBeComputed(catalogEntityType.Value);
                            if (!canBeComputed)
                            {
                                return true;
                            }

                            {
                                Debug(
                                    $"RegularUserPermission {catalogPermission} error: Space {serverSpace.Name}: is OK. But item is not static ");
                                return false;
                            }
                        }

                        // Any access mode other than ReadOnly and ReadNStaticItemsCUD throws here
                        // instead of answering.
                        throw new NotSupportedException();
                    }
                // The three non-CRUD permissions return true without looking at the space, and
                // CannotSee is included in that.
                case CatalogPermission.CannotSee:
                    return true;
                case CatalogPermission.CanSeeButCannotRun:
                    return true;
                case CatalogPermission.CanRun:
                    return true;
                // A permission value with no case throws NotSupportedException.
                default:
                    throw new NotSupportedException("CatalogPermission for advanced space not supported");
            }
        }

        private void Debug(string s)
        {
        }

        public async Task<bool> HasAdvancedSpaceLicenseAsync(IServerSpace serverSpace)
        {
            // The lookup is passed CancellationToken.None, so the caller cannot cancel it.
            var result = await _tokenizedSpaceLicensesService.GetAdvancedSpaceLicenseAsync(serverSpace.Name, CancellationToken.None);

            // Errors return false. An Ok result holding false also returns false, via the last
            // branch, so callers cannot tell the two cases apart from the return value.
            if (result.IsError)
            {
                Debug($"Advanced space license: Error instead of license for space {serverSpace.Name}: {result.ErrorValue}");
                return false;
            }
            else if (result.IsOk && result.ResultValue)
            {
                return true;
            }

            else
            {
                Debug($"Advanced space license error: Space {serverSpace.Name} has NO license.");
                return false;
            }

        }
    }
}
