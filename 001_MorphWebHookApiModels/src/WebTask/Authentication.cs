/*
 * Authentication kinds for web tasks. Each subclass reports its kind through Type, and only the
 * presumed-user variant carries data, an email address.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public abstract class AuthenticationModel
    {
        protected abstract AuthenticationType AuthType();

        /// <summary>
        /// The empty setter lets deserialization assign Type without effect; reads always come from
        /// the subclass override.
        /// </summary>
        public AuthenticationType Type
        {
            get => AuthType();
            set {}
        }
    }
    
    public class MicrosoftAccountAuthorization: AuthenticationModel
    {
        protected override AuthenticationType AuthType()
        {
            return AuthenticationType.Microsoft;
        }
    }
    
    public class GoogleAccountAuthorization: AuthenticationModel
    {
        protected override AuthenticationType AuthType()
        {
            return AuthenticationType.Google;
        }
    }
    
    public class EMailAuthorization: AuthenticationModel
    {
        protected override AuthenticationType AuthType()
        {
            return AuthenticationType.EMail;
        }
    }
    
    public class PresumedUserAuthorization : AuthenticationModel
    {
        public PresumedUserAuthorization()
        {
        }
        
        /// <summary>
        /// The parameterless constructor leaves Email null; this one sets it.
        /// </summary>
        public PresumedUserAuthorization(string email)
        {
            Email = email;
        }
        
        public string Email { get; set; }

        protected override AuthenticationType AuthType()
        {
            return AuthenticationType.PresumedUser;
        }
    }
}
