using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A user added to the access list of a web space, by e-mail, with a role.
    /// </summary>
    [Serializable]
    public sealed class AddWebSpaceAclEmailData
    {
        public AddWebSpaceAclEmailData(string email, WebSpaceAclRole role)
        {
            this.email = email;
            this.role = role;
        }

        // ReSharper disable InconsistentNaming
        public string email { get; }

        public WebSpaceAclRole role { get; }
        // ReSharper restore InconsistentNaming
    }

    /// <summary>
    /// The new role of an access entry; the e-mail stays as it is.
    /// </summary>
    [Serializable]
    public sealed class UpdateWebSpaceAclEmailData
    {
        public UpdateWebSpaceAclEmailData(WebSpaceAclRole role)
        {
            this.role = role;
        }

        // ReSharper disable once InconsistentNaming
        public WebSpaceAclRole role { get; }
    }

    // As with the domain commands, the space is named by webSpaceId, which holds the space name
    // the web console gives.

    [Serializable]
    public sealed class AddWebSpaceAclEmail
    {
        public AddWebSpaceAclEmail(string webSpaceId, AddWebSpaceAclEmailData data)
        {
            this.webSpaceId = webSpaceId;
            this.data = data;
        }

        // ReSharper disable InconsistentNaming
        public string webSpaceId { get; }

        public AddWebSpaceAclEmailData data { get; }
        // ReSharper restore InconsistentNaming
    }

    [Serializable]
    public sealed class UpdateWebSpaceAclEmail
    {
        public UpdateWebSpaceAclEmail(string webSpaceId, string aclId, UpdateWebSpaceAclEmailData data)
        {
            this.webSpaceId = webSpaceId;
            this.aclId = aclId;
            this.data = data;
        }

        // ReSharper disable InconsistentNaming
        public string webSpaceId { get; }

        public string aclId { get; }

        public UpdateWebSpaceAclEmailData data { get; }
        // ReSharper restore InconsistentNaming
    }
}
