using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// How users sign in to a web space: whether guests are let in.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceAuthentication
    {
        public WebSpaceAuthentication(bool allowGuestUsers)
        {
            this.allowGuestUsers = allowGuestUsers;
        }

        // ReSharper disable once InconsistentNaming
        public bool allowGuestUsers { get; }
    }
}
