/*
 * Maps connector credential status records between the internal model and the RPC DTO in both
 * directions. Each public method copies the connector id and name, and hands the availability
 * value to a private enum translator with the same name. The two translators list the same five
 * availability states on each side and throw ArgumentOutOfRangeException for any other value.
 * Adding a state to either enum therefore needs a matching arm in both switches, or conversions of
 * that state will fail at run time.
 */
using Morph.AgentContracts.RPCModels.Repository;
using Morph.CSContracts.DataConnectors.Capsules;
using System;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class RuntimeConnectorCredentialStatusDtoBuilder
    {
        public static RuntimeConnectorCredentialStatusDto ToDto(RuntimeConnectorCredentialStatus model)
        {
            ArgumentNullException.ThrowIfNull(model);

            // A null ConnectorName becomes an empty string, so a null name does not survive a
            // round trip: it comes back as "".
            return new RuntimeConnectorCredentialStatusDto
            {
                ConnectorId = model.ConnectorId,
                ConnectorName = model.ConnectorName ?? "",
                Availability = ToDto(model.Availability),
            };
        }

        /// <summary>
        /// Mirrors ToDto in the opposite direction, with the same null-to-empty substitution for
        /// the connector name.
        /// </summary>
        public static RuntimeConnectorCredentialStatus ToModel(RuntimeConnectorCredentialStatusDto dto)
        {
            ArgumentNullException.ThrowIfNull(dto);

            return new RuntimeConnectorCredentialStatus
            {
                ConnectorId = dto.ConnectorId,
                ConnectorName = dto.ConnectorName ?? "",
                Availability = ToModel(dto.Availability),
            };
        }

        private static RuntimeConnectorCredentialAvailabilityDto ToDto(RuntimeConnectorCredentialAvailability availability)
        {
            // Members are matched by name rather than cast by number, so the underlying integer
            // values of the two enums need not line up. An undefined value, such as an integer
            // cast to the enum outside its five names, throws instead of passing through.
            return availability switch
            {
                RuntimeConnectorCredentialAvailability.Available => RuntimeConnectorCredentialAvailabilityDto.Available,
                RuntimeConnectorCredentialAvailability.AuthorizationRequired => RuntimeConnectorCredentialAvailabilityDto.AuthorizationRequired,
                RuntimeConnectorCredentialAvailability.Stale => RuntimeConnectorCredentialAvailabilityDto.Stale,
                RuntimeConnectorCredentialAvailability.UnavailableInSharedOnlyScope => RuntimeConnectorCredentialAvailabilityDto.UnavailableInSharedOnlyScope,
                RuntimeConnectorCredentialAvailability.InvalidPerUserConfiguration => RuntimeConnectorCredentialAvailabilityDto.InvalidPerUserConfiguration,
                _ => throw new ArgumentOutOfRangeException(nameof(availability), availability, null)
            };
        }

        private static RuntimeConnectorCredentialAvailability ToModel(RuntimeConnectorCredentialAvailabilityDto availability)
        {
            // Same name-by-name translation as the DTO direction, with the same exception for
            // undefined values.
            return availability switch
            {
                RuntimeConnectorCredentialAvailabilityDto.Available => RuntimeConnectorCredentialAvailability.Available,
                RuntimeConnectorCredentialAvailabilityDto.AuthorizationRequired => RuntimeConnectorCredentialAvailability.AuthorizationRequired,
                RuntimeConnectorCredentialAvailabilityDto.Stale => RuntimeConnectorCredentialAvailability.Stale,
                RuntimeConnectorCredentialAvailabilityDto.UnavailableInSharedOnlyScope => RuntimeConnectorCredentialAvailability.UnavailableInSharedOnlyScope,
                RuntimeConnectorCredentialAvailabilityDto.InvalidPerUserConfiguration => RuntimeConnectorCredentialAvailability.InvalidPerUserConfiguration,
                _ => throw new ArgumentOutOfRangeException(nameof(availability), availability, null)
            };
        }
    }
}
