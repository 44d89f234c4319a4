/*
 * Request and response shapes for password login: the request carries credentials, request token,
 * client seed, keep-signed-in flag and provider; the response carries a token.
 */
namespace Morph.Server.WebConsole.Models.Account
{
    public class LoginResponse
    {
        public string Token { get; set; }
    }

	public class LoginRequest
    {
		public string RequestToken { get; set; }
		public string ClientSeed { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public bool KeepSignedIn { get; set; }
		public Morph.Server.Dto.V1.Auth.PasswordAuthProviderTypeDto Provider { get; set; }

    }
}
