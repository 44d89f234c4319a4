namespace Morph.Server.FSLogic.Models
{
    public partial class UserProtoContext
    {
        public UserProtoContext(InitiatorType initiatorType, InitiatorAuthentication initiatorAuthentication)
        {
            this.initiatorType = initiatorType;
            this.initiatorAuthentication = initiatorAuthentication;
        }

        /// <summary>The initiator under the name of the compiled field the sessions read.</summary>
        internal InitiatorType initiator => this.initiatorType;
    }
}
