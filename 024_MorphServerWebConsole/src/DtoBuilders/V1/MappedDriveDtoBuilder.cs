/*
 * Converts network drive models to the web console's mapped-drive DTOs, and converts an incoming
 * map request DTO into the service-layer request. The list overload builds each drive through the
 * single-drive overload, which gets each DTO field from its own helper. GetWindowsAccount,
 * MapCredentials and MapMappingError pattern-match on the drive's F# union state to read the
 * mapping configuration, so each field depends on which state the drive is in. No state is shared
 * between calls, so every method can be called independently.
 */
using System;
using System.Linq;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.Dto.V1.Admin.MappedDrives;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.ServerSettings;
using Microsoft.FSharp.Core;
using ServiceMapDriveRequest = Morph.Server.FSLogic.Models.DriveMapping.MapDriveRequest;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class MappedDriveDtoBuilder
    {
        /// <summary>
        /// The computing agent is checked up front, but items is not. A null items sequence fails
        /// inside LINQ's Select instead.
        /// </summary>
        public static MappedDriveListResponseDto BuildDto(System.Collections.Generic.IEnumerable<NetworkDrive> items, IComputingAgent computingAgent)
        {
            if (computingAgent == null)
            {
                throw new ArgumentNullException(nameof(computingAgent));
            }

            return new MappedDriveListResponseDto
            {
                Values = items
                    .Select(x => BuildDto(x, computingAgent))
                    .OrderBy(x => x.Drive)
                    .ToArray()
            };
        }

        /// <summary>
        /// Both arguments are required. DriveInfo supplies the identity fields, and the helpers
        /// below derive the state, error, reachability, credentials and account fields.
        /// </summary>
        public static MappedDriveDto BuildDto(NetworkDrive networkDrive, IComputingAgent computingAgent)
        {
            if (networkDrive == null)
            {
                throw new ArgumentNullException(nameof(networkDrive));
            }

            if (computingAgent == null)
            {
                throw new ArgumentNullException(nameof(computingAgent));
            }

            return new MappedDriveDto
            {
                Drive = networkDrive.DriveInfo.Drive,
                Guid = networkDrive.DriveInfo.Guid,
                UncPath = networkDrive.DriveInfo.ResourceUnc,
                DriveState = MapState(networkDrive.DriveState),
                DriveError = MapMappingError(networkDrive),
                Reachability = MapReachability(networkDrive),
                Credentials = MapCredentials(networkDrive),
                WindowsAccount = GetWindowsAccount(computingAgent, networkDrive)
            };
        }

        /// <summary>
        /// Returns null for states that carry no configuration (Mapping, Removing). The Mapped,
        /// RemovalCandidate and MapFailed states resolve the account from their config's
        /// authentication.
        /// </summary>
        private static string? GetWindowsAccount(IComputingAgent computingAgent, NetworkDrive networkDrive)
        {
            // With default authentication the drive runs as the computing agent's own Windows
            // account. User credentials report that user. Any other authentication case throws
            // NotImplementedException.
            string? getName(NetworkDriveAuthentication networkDriveAuthentication)
            {
                var auth = networkDriveAuthentication;
                // The loop body either returns or throws, so it runs at most once.
                while (!auth.IsDefault)
                {
                    if (auth is NetworkDriveAuthentication.UserCredentials userCredentials)
                    {
                        return userCredentials.user;
                    }

                    throw new NotImplementedException();
                }

                return computingAgent.WindowsAccount;
            }

            return networkDrive.DriveState switch
            {
                NetworkDriveState.Mapped mapped => getName(mapped.config.Authentication),
                NetworkDriveState.RemovalCandidate removalCandidate => getName(removalCandidate.config.Authentication),
                NetworkDriveState.MapFailed mapFailed => getName(mapFailed.config.Authentication),
                _ => null
            };
        }

        /// <summary>
        /// Only Mapped and MapFailed report credentials. A RemovalCandidate gets null here even
        /// though GetWindowsAccount still reports its account.
        /// </summary>
        private static MappedDriveCredentialsInfoDto? MapCredentials(NetworkDrive networkDrive)
        {
            return networkDrive.DriveState switch
            {
                NetworkDriveState.Mapped mapped => MapNetworkDriveAuthentication(mapped.config.Authentication),
                NetworkDriveState.MapFailed mapFailed => MapNetworkDriveAuthentication(mapFailed.config.Authentication),
                _ => null
            };
        }

        /// <summary>
        /// Same branching as getName in GetWindowsAccount. Explicit user credentials set
        /// UseAnotherAccountCreds to true with that user, and any other non-default case throws.
        /// </summary>
        private static MappedDriveCredentialsInfoDto MapNetworkDriveAuthentication(NetworkDriveAuthentication networkDriveAuthentication)
        {
            var auth = networkDriveAuthentication;

            while (!auth.IsDefault)
            {
                switch (auth)
                {
                    case NetworkDriveAuthentication.UserCredentials userCredentials:
                        return new MappedDriveCredentialsInfoDto
                        {
                            UseAnotherAccountCreds = true,
                            Account = userCredentials.user
                        };
                    default:
                        throw new NotImplementedException();
                }
            }

            // Default authentication is reported as not using another account, with an empty
            // account string rather than null.
            return new MappedDriveCredentialsInfoDto
            {
                UseAnotherAccountCreds = false,
                Account = string.Empty
            };
        }

        /// <summary>
        /// Only the Unreachable case produces text, built from the date and time of its since
        /// value. Those DateTime format methods follow the current culture. Every other
        /// reachability yields an empty string, not null.
        /// </summary>
        private static string MapReachability(NetworkDrive networkDrive)
        {
            return networkDrive.DriveReachability switch
            {
                DriveReachability.Unreachable unreachable =>
                    $"Unreachable since {unreachable.since.ToShortDateString()} {unreachable.since.ToLongTimeString()}",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Only MapFailed carries an error, so other states give a null DriveError.
        /// </summary>
        private static MappedDriveErrorDto? MapMappingError(NetworkDrive networkDrive)
        {
            return networkDrive.DriveState switch
            {
                NetworkDriveState.MapFailed failedMapping => new MappedDriveErrorDto {Message = failedMapping.error.Message},
                _ => null
            };
        }

        /// <summary>
        /// Maps by union tag rather than by type, with MapFailed renamed to MappingFailed. Any tag
        /// not listed throws NotSupportedException.
        /// </summary>
        public static MappedDriveStateDto MapState(NetworkDriveState driveState)
        {
            return driveState.Tag switch
            {
                NetworkDriveState.Tags.Mapped => MappedDriveStateDto.Mapped,
                NetworkDriveState.Tags.RemovalCandidate => MappedDriveStateDto.RemovalCandidate,
                NetworkDriveState.Tags.Mapping => MappedDriveStateDto.Mapping,
                NetworkDriveState.Tags.MapFailed => MappedDriveStateDto.MappingFailed,
                NetworkDriveState.Tags.Removing => MappedDriveStateDto.Removing,
                _ => throw new NotSupportedException($"State {driveState.Tag} not supported.")
            };
        }

        /// <summary>
        /// Reverse direction: turns the API request into the service request.
        /// </summary>
        internal static ServiceMapDriveRequest ToServiceRequest(MapDriveRequestDto requestDto)
        {
            if (requestDto == null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            // Account and Password are used only when UseAnotherAccountCreds is true. The password
            // is marked non-null without being checked. Otherwise both are ignored and Default
            // authentication is used.
            var auth = requestDto.UseAnotherAccountCreds
                ? NetworkDriveAuthentication.NewUserCredentials(requestDto.Account, requestDto.Password!)
                : NetworkDriveAuthentication.Default;

            return new ServiceMapDriveRequest(
                requestDto.Drive,
                requestDto.UncPath,
                auth,
                FSharpOption<string>.None);
        }
    }
}
