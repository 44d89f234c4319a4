/*
 * Converts a space's manageable storage locations into response DTOs for the web console. The list
 * overload checks for null and maps each item through the single-item overload. That overload
 * switches on the location kind: public folder, local drive or network drive. Network drives also
 * carry their UNC path, plus a drive state and an error that two private helpers derive from the
 * optional mapped-drive state.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Admin.MappedDrives;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.Spaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class SpaceLocationDtoBuilder
    {

        /// <summary>
        /// Items keep their input order; an empty list yields an empty Values list, and a null list
        /// throws before any mapping.
        /// </summary>
        public static SpaceLocationsListResponseDto ToDto(List<ManageableLocationItem> items)
        {
            if (items is null) throw new ArgumentNullException("items");

            return new SpaceLocationsListResponseDto
            {
                Values = items.Select(x => ToDto(x)).ToList()
            };
        }

        public static SpaceLocationDto ToDto(ManageableLocationItem item)
        {
            switch (item.Location)
            {
                // The public folder gets a fixed title and is reported available regardless of
                // item.Availability; it has no drive letter.
                case Location.PublicFolder:
                    return new SpaceLocationDto
                    {
                        Handle = item.Id,
                        IsEnabled = item.IsEnabled,
                        Title = "Public folder",
                        LocationType = SpaceLocationTypeDto.PublicFolder,
                        IsAvailable = true
                    };
                // Local drives are titled from the drive name, for example "Drive D" for a drive
                // named D, and are available unless their availability is marked missing.
                case Location.LocalDrive l:
                    return new SpaceLocationDto
                    {
                        Handle = item.Id,
                        Drive = l.localDrive.LocalDrive,
                        LocationType = SpaceLocationTypeDto.LocalDrive,
                        IsEnabled = item.IsEnabled,
                        Title = $"Drive {l.localDrive.LocalDrive}",
                        IsAvailable = !item.Availability.IsMissing
                    };
                // Unlike the other branches, the handle here comes from n.LocationBase.Id rather
                // than item.Id.
                case Location.NetworkDrive n:
                    return new SpaceLocationDto
                    {
                        Handle = n.LocationBase.Id,
                        Drive = n.mappedDrive.NetworkDrive,
                        LocationType = SpaceLocationTypeDto.NetworkDrive,
                        IsEnabled = item.IsEnabled,
                        Title = $"Drive {n.mappedDrive.NetworkDrive}",
                        UncPath = n.mappedDrive.SharedResourceUnc,
                        IsAvailable = !item.Availability.IsMissing,
                        DriveState = MapDriveState(n),
                        DriveError = MapDriveError(n)
                    };

                // Any other location kind throws NotSupportedException, so a new Location case
                // needs its own branch here.
                default:
                    throw new NotSupportedException();
            }
            ;
        }

        /// <summary>
        /// Only a MapFailed state yields an error DTO carrying the failure message; any other
        /// state, or no state at all, yields null.
        /// </summary>
        private static MappedDriveErrorDto? MapDriveError(Location.NetworkDrive drive)
        {
            return drive.mappedDriveState.Match(
                s =>
                {
                    if (s is NetworkDriveState.MapFailed m)
                    {
                        return new MappedDriveErrorDto { Message = m.error.Message };
                    }
                    return null;
                },
                () => null
            );
        }

        /// <summary>
        /// With no recorded state the drive is reported as NotConfigured; otherwise
        /// MappedDriveDtoBuilder.MapState translates the state.
        /// </summary>
        private static MappedDriveStateDto MapDriveState(Location.NetworkDrive drive)
        {
            return drive.mappedDriveState.Match(
                s =>
                {
                    return MappedDriveDtoBuilder.MapState(s);
                },
                () => MappedDriveStateDto.NotConfigured
            );
        }

    }
}
