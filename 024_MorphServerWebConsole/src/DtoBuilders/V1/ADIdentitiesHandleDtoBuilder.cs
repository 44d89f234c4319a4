/*
 * Converts Active Directory groups and users into opaque handles and back. It copies their fields
 * into handle-content DTOs that an IHandleEncoder encodes or decodes. The methods work in pairs: a
 * handle from BuildGroupHandle is read by DecodeGroup, and one from BuildUserHandle by DecodeUser.
 * Each decoder checks the decoded DTO's DomainIdentityType against the kind it expects and throws
 * on a mismatch. Null arguments throw ArgumentNullException before the encoder is touched.
 */
using System;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Admin.ActiveDirectory;
using Morph.Server.WebConsole.Models;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class ADIdentitiesHandleDtoBuilder
    {
        /// <summary>
        /// Only FullyQualifiedName, Guid, Name and Sid travel in a group handle, so no other
        /// AdGroup property comes back from DecodeGroup.
        /// </summary>
        public static Morph.Server.WebConsole.Models.Handle BuildGroupHandle(
            Morph.Server.BusinessLogic.Model.WindowsIdentities.AdGroup adgroup,
            Morph.Server.WebConsole.Services.IHandleEncoder handleEncoder)
        {
            if (adgroup == null) throw new ArgumentNullException(nameof(adgroup));
            if (handleEncoder == null) throw new ArgumentNullException(nameof(handleEncoder));

            var identityDto = new Morph.Server.Dto.V1.Admin.ActiveDirectory.ADGroupIdentityHandleContentDto()
            {
                FullyQualifiedName = adgroup.FullyQualifiedName,
                Guid = adgroup.Guid,
                Name = adgroup.Name,
                Sid = adgroup.Sid
            };
            return handleEncoder.EncodeModel(identityDto);
        }

        /// <summary>
        /// Rebuilds an AdGroup from a handle produced by BuildGroupHandle, using the same encoder.
        /// </summary>
        public static Morph.Server.BusinessLogic.Model.WindowsIdentities.AdGroup DecodeGroup(Morph.Server.WebConsole.Models.Handle handle,
            Morph.Server.WebConsole.Services.IHandleEncoder handleEncoder)
        {
            if (handle == null) throw new ArgumentNullException(nameof(handle));
            if (handleEncoder == null) throw new ArgumentNullException(nameof(handleEncoder));

            Morph.Server.Dto.V1.Admin.ActiveDirectory.ADGroupIdentityHandleContentDto decoded =
                handleEncoder
                    .DecodeHandle<Morph.Server.Dto.V1.Admin.ActiveDirectory.ADGroupIdentityHandleContentDto>(
                        handle);
            // A decoded DTO whose kind is not Group ends in a general Exception with the message
            // "Wrong handle" rather than a half-filled AdGroup.
            if (decoded.DomainIdentityType !=
                Morph.Server.Dto.Types.Spaces.DomainIdentityType.Group)
            {
                throw new Exception("Wrong handle");
            }

            return new Morph.Server.BusinessLogic.Model.WindowsIdentities.AdGroup()
            {
                FullyQualifiedName = decoded.FullyQualifiedName,
                Guid = decoded.Guid,
                Name = decoded.Name,
                Sid = decoded.Sid
            };
        }


        /// <summary>
        /// A user handle carries FullName where a group handle carries Name; the other three fields
        /// are the same.
        /// </summary>
        public static Morph.Server.WebConsole.Models.Handle BuildUserHandle(
            Morph.Server.BusinessLogic.Model.WindowsIdentities.AdUser aduser,
            Morph.Server.WebConsole.Services.IHandleEncoder handleEncoder)
        {
            if (aduser == null) throw new ArgumentNullException(nameof(aduser));
            if (handleEncoder == null) throw new ArgumentNullException(nameof(handleEncoder));

            // FullName, FullyQualifiedName, Guid and Sid are the only fields copied; DecodeUser
            // restores exactly these four.
            var identityDto =
                new Morph.Server.Dto.V1.Admin.ActiveDirectory.ADUserIdentityHandleContentDto()
                {
                    FullName = aduser.FullName,
                    FullyQualifiedName = aduser.FullyQualifiedName,
                    Guid = aduser.Guid,
                    Sid = aduser.Sid
                };
            return handleEncoder.EncodeModel(identityDto);
        }

        /// <summary>
        /// Reverses BuildUserHandle; the handle must have been encoded by a compatible
        /// IHandleEncoder.
        /// </summary>
        public static Morph.Server.BusinessLogic.Model.WindowsIdentities.AdUser DecodeUser(
            Morph.Server.WebConsole.Models.Handle handle,
            Morph.Server.WebConsole.Services.IHandleEncoder handleEncoder)
        {
            if (handle == null) throw new ArgumentNullException(nameof(handle));
            if (handleEncoder == null) throw new ArgumentNullException(nameof(handleEncoder));

            Morph.Server.Dto.V1.Admin.ActiveDirectory.ADUserIdentityHandleContentDto decoded =
                handleEncoder
                    .DecodeHandle<Morph.Server.Dto.V1.Admin.ActiveDirectory.ADUserIdentityHandleContentDto>(
                        handle);
            // A decoded kind other than User is rejected with the same "Wrong handle" exception
            // the group decoder throws.
            if (decoded.DomainIdentityType !=
                Morph.Server.Dto.Types.Spaces.DomainIdentityType.User)
            {
                throw new Exception("Wrong handle");
            }

            return new Morph.Server.BusinessLogic.Model.WindowsIdentities.AdUser()
            {
                FullName = decoded.FullName,
                FullyQualifiedName = decoded.FullyQualifiedName,
                Guid = decoded.Guid,
                Sid = decoded.Sid
            };
        }
    }
}
