/*
 * Request and response shapes for resolving an Active Directory user or group given as
 * DOMAIN\name, plus the content models that hold the identity data behind a handle. Requests are
 * checked by data annotations, and the regex must match the whole value: "CORP\jsmith" passes,
 * while "jsmith" or "\jsmith" fails because a backslash with at least one character on each side
 * is required. The two content classes preset DomainIdentityType, so a new instance reports user
 * or group without being set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.Types.Spaces;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.Dto.V1.Admin.ActiveDirectory
{
    public class ResolveUserRequestDto
    {
        /// <summary>
        /// Required is needed because the regex attribute accepts null or empty values and only
        /// checks non-empty ones.
        /// </summary>
        [Required(ErrorMessage = "Name required.")]
        [RegularExpression(@".+\\.+", ErrorMessage = "Name should be in format DOMAIN\\username.")]
        public string FullyQualifiedName { get; set; }
    }

    public class ResolveUserResponseDto
    {
        /// <summary>
        /// Идентификатор пользователя, по которому можно запросить информацию в Сервисе моделей
        /// </summary>
        public string UserHandle { get; set; }

        public string FullyQualifiedName { get; set; }
    }

    public class ResolveGroupRequestDto
    {
        [Required(ErrorMessage = "Name required")]
        [RegularExpression(@".+\\.+", ErrorMessage = "Name should be in format DOMAIN\\groupname.")]
        public string FullyQualifiedName { get; set; }
    }

    public class ResolveGroupResponseDto
    {
        /// <summary>
        /// Идентификатор группы, по которому можно запросить информацию в Сервисе моделей
        /// </summary>
        public string GroupHandle { get; set; }

        public string FullyQualifiedName { get; set; }
    }

    public class ADGroupIdentityHandleContentDto : IHandeEncodedContentModel
    {
        public string Name { get; set; }
        public string FullyQualifiedName { get; set; }
        public string Sid { get; set; }
        /// <summary>
        /// Nullable, so the identity may be stored without a GUID.
        /// </summary>
        public Guid? Guid { get; set; }
        public DomainIdentityType DomainIdentityType { get; set; } = DomainIdentityType.Group;
    }

    public class ADUserIdentityHandleContentDto : IHandeEncodedContentModel
    {
        public string FullName { get; set; }
        public string FullyQualifiedName { get; set; }
        public string Sid { get; set; }
        public Guid? Guid { get; set; }
        public DomainIdentityType DomainIdentityType { get; set; } = DomainIdentityType.User;
    }
}
