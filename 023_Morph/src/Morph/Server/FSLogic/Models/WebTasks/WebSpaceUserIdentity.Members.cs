namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// The record's constructor and properties.
    /// </summary>
    public partial class WebSpaceUserIdentity
    {
        public WebSpaceUserIdentity(string webSpaceUserId, string email)
        {
            this.webSpaceUserId = webSpaceUserId;
            this.email = email;
        }

        public string WebSpaceUserId => this.webSpaceUserId;

        public string Email => this.email;
    }
}
