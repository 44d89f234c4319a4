using System;
using System.Text;

namespace Morph.DataDrivers.RestApi
{
    /// <summary>Класс помощник для формирования строки BasicAuthentication авторизации</summary>
    public static class AuthenticationBasicCredentialsEncoder
    {
        /// <summary>Кодирование логина и пароля в формате, описанном в BasicAuthentication стандарте</summary>
        /// <remarks>RFC7617</remarks>
        public static (string, string) EncodeCredentials(string login, string password)
        {
            // A null login or password becomes empty, so null and null encode as ":" before
            // Base64.
            var plainCredentials = new StringBuilder()
                .Append(login ?? string.Empty)
                .Append(':')
                .Append(password ?? string.Empty)
                .ToString();
            // UTF-8 bytes of "login:password" are Base64 encoded; for example "a:b" becomes
            // "YTpi".
            var encodedCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(plainCredentials));
            // The first item names the scheme; the second is a lookup result followed by the
            // encoded credentials.
            return ("Basic", StringResolver.Lookup(-1523472704) + encodedCredentials);
        }
    }
}
