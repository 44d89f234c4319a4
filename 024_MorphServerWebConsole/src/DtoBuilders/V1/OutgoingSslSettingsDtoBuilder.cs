/*
 * Converts outgoing SSL settings between the server-settings model and the V1 DTOs, in both
 * directions. ToDto and ToClientSettingDto build two DTO types with the same content. ToModel
 * rebuilds the model from a configure request plus the current server settings. Each direction
 * goes through paired private overloads for protocols, certificate behaviour and allowlist items,
 * and any value those overloads do not recognise throws NotSupportedException.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    using System;
    using System.Linq;
    using Morph.Server.BusinessLogic.Interfaces;
    using Morph.Server.Dto.V1.OutgoingSslConnectionSettings;
    using Morph.Server.FSLogic.Models.ServerSettings;
    
    public static class OutgoingSslSettingsDtoBuilder
    {
        /// <summary>
        /// Maps every protocol, every allowlist entry and the certificate behaviour into the DTO,
        /// keeping the model's order in both arrays.
        /// </summary>
        public static OutgoingSslSettingsDto ToDto(OutgoingSslSettings model)
        {
            return new OutgoingSslSettingsDto
            {
                PermittedProtocols = model.SecurityProtocols.Select(MapPermittedProtocol).ToArray(),
                Allowlist = model.Allowlist.Select(MapAllowListItem).ToArray(),
                WrongCertificatesBehaviour = MapWrongCertificatesBehaviour(model.WrongCertificatesBehaviour)
            };
        }

        /// <summary>
        /// Fills the client-settings DTO with the same three mappings as ToDto, so for one model
        /// the two outputs carry identical content.
        /// </summary>
        public static SslClientSettingsDto ToClientSettingDto(OutgoingSslSettings model)
        {
            return new SslClientSettingsDto
            {
                PermittedProtocols = model.SecurityProtocols.Select(MapPermittedProtocol).ToArray(),
                Allowlist = model.Allowlist.Select(MapAllowListItem).ToArray(),
                WrongCertificatesBehaviour = MapWrongCertificatesBehaviour(model.WrongCertificatesBehaviour)
            };
        }

        /// <summary>
        /// Both arguments are checked first. The protocol list and certificate behaviour always
        /// come from the request, while the allowlist may come from the current settings.
        /// </summary>
        public static OutgoingSslSettings ToModel(ConfigureOutgoingSslSettingsDto dto, IServerSettings currentServerSettings)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            if (currentServerSettings == null) throw new ArgumentNullException(nameof(currentServerSettings));

            // A null allowlist in the request keeps the allowlist already stored in the server
            // settings, whereas an empty array replaces it with no entries.
            var newAllowList = dto.Allowlist == null
                ? currentServerSettings.OutgoingSsl.Allowlist
                : dto.Allowlist.Select(MapAllowListItem).ToArray();
            return new OutgoingSslSettings(dto.PermittedProtocols.Select(MapPermittedProtocol).ToArray(),
                                                   MapWrongCertificatesBehaviour(dto.WrongCertificatesBehaviour),
                                                   newAllowList);
        }

        /// <summary>
        /// Trims host and fingerprint and turns a null into an empty string, so a host of " host1 "
        /// is stored as "host1". A null item throws ArgumentNullException and aborts the whole
        /// ToModel call.
        /// </summary>
        private static CertificatesAllowlistItem MapAllowListItem(CertificatesAllowlistItemDto itemDto)
        {
            if (itemDto == null) throw new ArgumentNullException(nameof(itemDto));
            return new CertificatesAllowlistItem(itemDto.Host?.Trim() ?? string.Empty, itemDto.Fingerprint?.Trim() ?? string.Empty);
        }
        
        /// <summary>
        /// Copies host and fingerprint as stored, without trimming. A null item throws
        /// ArgumentNullException.
        /// </summary>
        private static CertificatesAllowlistItemDto MapAllowListItem(CertificatesAllowlistItem model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            return new CertificatesAllowlistItemDto()
            {
                Host = model.Host,
                Fingerprint = model.Fingerprint
            };
        }

        /// <summary>
        /// Maps only the three known request values. Any other value, such as an out-of-range
        /// integer cast to the enum, throws NotSupportedException.
        /// </summary>
        private static WrongCertificatesBehaviour MapWrongCertificatesBehaviour(WrongCertificatesBehaviourDto dto)
        {
            switch (dto)
            {
                case WrongCertificatesBehaviourDto.Forbid:
                    return WrongCertificatesBehaviour.Forbid;
                
                case WrongCertificatesBehaviourDto.PermitAll:
                    return WrongCertificatesBehaviour.PermitAll;
                
                case WrongCertificatesBehaviourDto.PermitAllowlistOnly:
                    return WrongCertificatesBehaviour.PermitAllowlistOnly;
                
                default: throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Matches the model value by its IsForbid, IsPermitAll and IsPermitAllowlistOnly flags,
        /// tested in that order. If none is set, NotSupportedException is thrown and the whole DTO
        /// build fails.
        /// </summary>
        private static WrongCertificatesBehaviourDto MapWrongCertificatesBehaviour(WrongCertificatesBehaviour model)
        {
            switch (model)
            {
                case var e when e.IsForbid: return WrongCertificatesBehaviourDto.Forbid;
                case var e when e.IsPermitAll: return WrongCertificatesBehaviourDto.PermitAll;
                case var e when e.IsPermitAllowlistOnly: return WrongCertificatesBehaviourDto.PermitAllowlistOnly;
                
                default: throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// Accepts only Ssl30, Tls10 and Tls11. Any other request value throws
        /// NotSupportedException, so one unknown protocol rejects the entire request.
        /// </summary>
        private static SecurityProtocolType MapPermittedProtocol(SecurityProtocolTypeDto protocolTypeDto)
        {
            switch (protocolTypeDto)
            {
                case SecurityProtocolTypeDto.Ssl30: return SecurityProtocolType.Ssl30;
                case SecurityProtocolTypeDto.Tls10: return SecurityProtocolType.Tls10;
                case SecurityProtocolTypeDto.Tls11: return SecurityProtocolType.Tls11;
                
                default: throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// Reverses the request mapping through the IsSsl30, IsTls10 and IsTls11 flags. A model
        /// protocol matching none of them throws, which makes ToDto and ToClientSettingDto fail for
        /// the whole settings object.
        /// </summary>
        private static SecurityProtocolTypeDto MapPermittedProtocol(SecurityProtocolType model)
        {
            switch (model)
            {
                case var e when e.IsSsl30: return SecurityProtocolTypeDto.Ssl30;
                case var e when e.IsTls10: return SecurityProtocolTypeDto.Tls10;
                case var e when e.IsTls11: return SecurityProtocolTypeDto.Tls11;
                
                default: throw new NotSupportedException();
            }
        }
    }
}
