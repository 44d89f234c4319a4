/*
 * Translates outgoing SSL settings between the server model and the RPC DTO: permitted protocols,
 * the certificate allowlist and the behaviour for wrong certificates. In each direction, every
 * list element and the behaviour value go through a private overload pair, with the overload
 * chosen by argument type. Every mapping is a switch that ends in NotSupportedException. A
 * protocol or behaviour added on one side but not mapped here therefore fails the whole conversion
 * instead of being dropped.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using Dto = Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.OutgoingSslSettingsDto;
using Model = Morph.Server.FSLogic.Models.ServerSettings.OutgoingSslSettings;

public static class OutgoingSslSettingsDtoBuilder
{
    public static Dto ToDto(Model model)
    {
        // Each protocol and allowlist item is mapped one to one, keeping the model's order.
        return new()
        {
            PermittedProtocols = model.SecurityProtocols.Select(MapPermittedProtocol).ToArray(),
            Allowlist = model.Allowlist.Select(MapAllowListItem).ToArray(),
            WrongCertificatesBehaviour = MapWrongCertificatesBehaviour(model.WrongCertificatesBehaviour),
        };
    }

    public static Model ToModel(Dto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // A null Allowlist becomes an empty array, so a DTO without one produces a model with no
        // allowlisted certificates.
        return new Model(
            securityProtocols: dto.PermittedProtocols.Select(MapPermittedProtocol).ToArray(),
            wrongCertificatesBehaviour: MapWrongCertificatesBehaviour(dto.WrongCertificatesBehaviour),
            allowlist: dto.Allowlist?.Select(MapAllowListItem)?.ToArray() ?? []);
    }
    
    /// <summary>
    /// Inbound host and fingerprint are trimmed, and null becomes an empty string: a Host of "
    /// example " is stored as "example", and a null Fingerprint is stored as "".
    /// </summary>
    private static Morph.Server.FSLogic.Models.ServerSettings.CertificatesAllowlistItem MapAllowListItem(Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.CertificatesAllowlistItemDto itemDto)
    {
        if (itemDto == null)
        {
            throw new ArgumentNullException(nameof(itemDto));
        }

        return new Morph.Server.FSLogic.Models.ServerSettings.CertificatesAllowlistItem(
            host: itemDto.Host?.Trim() ?? string.Empty,
            fingerprint: itemDto.Fingerprint?.Trim() ?? string.Empty);
    }

    /// <summary>
    /// Outbound values are copied as the model holds them, without trimming; a null item throws.
    /// </summary>
    private static Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.CertificatesAllowlistItemDto MapAllowListItem(Morph.Server.FSLogic.Models.ServerSettings.CertificatesAllowlistItem model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        return new Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.CertificatesAllowlistItemDto
        {
            Host = model.Host,
            Fingerprint = model.Fingerprint,
        }; 
    }

    /// <summary>
    /// Enum values outside the three named members, such as a cast integer, throw
    /// NotSupportedException.
    /// </summary>
    private static Morph.Server.FSLogic.Models.ServerSettings.WrongCertificatesBehaviour MapWrongCertificatesBehaviour(Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.WrongCertificatesBehaviourDto dto)
    {
        return dto switch
        {
            Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.WrongCertificatesBehaviourDto.Forbid => Morph.Server.FSLogic.Models.ServerSettings.WrongCertificatesBehaviour.Forbid,
            Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.WrongCertificatesBehaviourDto.PermitAll => Morph.Server.FSLogic.Models.ServerSettings.WrongCertificatesBehaviour.PermitAll,
            Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.WrongCertificatesBehaviourDto.PermitAllowlistOnly => Morph.Server.FSLogic.Models.ServerSettings.WrongCertificatesBehaviour.PermitAllowlistOnly,
            _ => throw new NotSupportedException(),
        };
    }
    
    /// <summary>
    /// The model side is matched through its Is* case properties rather than through enum values.
    /// </summary>
    private static Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.WrongCertificatesBehaviourDto MapWrongCertificatesBehaviour(Morph.Server.FSLogic.Models.ServerSettings.WrongCertificatesBehaviour model)
    {
        return model switch
        {
            _ when model.IsForbid => Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.WrongCertificatesBehaviourDto.Forbid,
            _ when model.IsPermitAll => Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.WrongCertificatesBehaviourDto.PermitAll,
            _ when model.IsPermitAllowlistOnly => Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.WrongCertificatesBehaviourDto.PermitAllowlistOnly,
            _ => throw new NotSupportedException(),
        };
    }
    
    /// <summary>
    /// Only Ssl30, Tls10 and Tls11 are recognised. Any other DTO value throws, which aborts ToModel
    /// for the whole settings object.
    /// </summary>
    private static Morph.Server.FSLogic.Models.ServerSettings.SecurityProtocolType MapPermittedProtocol(Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.SecurityProtocolTypeDto protocolTypeDto)
    {
        return protocolTypeDto switch
        {
            Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.SecurityProtocolTypeDto.Ssl30 => Morph.Server.FSLogic.Models.ServerSettings.SecurityProtocolType.Ssl30,
            Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.SecurityProtocolTypeDto.Tls10 => Morph.Server.FSLogic.Models.ServerSettings.SecurityProtocolType.Tls10,
            Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.SecurityProtocolTypeDto.Tls11 => Morph.Server.FSLogic.Models.ServerSettings.SecurityProtocolType.Tls11,
            _ => throw new NotSupportedException()
        };
    }
    
    /// <summary>
    /// Mirrors the DTO-to-model protocol map, so both switches need the same cases when a protocol
    /// is added.
    /// </summary>
    private static Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.SecurityProtocolTypeDto MapPermittedProtocol(Morph.Server.FSLogic.Models.ServerSettings.SecurityProtocolType model)
    {
        return model switch
        {
            _ when model.IsSsl30 => Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.SecurityProtocolTypeDto.Ssl30,
            _ when model.IsTls10 => Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.SecurityProtocolTypeDto.Tls10,
            _ when model.IsTls11 => Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings.SecurityProtocolTypeDto.Tls11,
            _ => throw new NotSupportedException()
        };
    }
}
