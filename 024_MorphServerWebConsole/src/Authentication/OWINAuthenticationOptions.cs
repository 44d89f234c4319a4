/*
 * Options type that only passes the authentication type name through to the OWIN base options.
 */
using Microsoft.Owin.Security;


namespace Morph.Server.WebConsole.Authentication
{
    public class OWINAuthenticationOptions : AuthenticationOptions
    {
        public OWINAuthenticationOptions(string authenticationType) : base(authenticationType)
        {
            ;
        }
    }
}
