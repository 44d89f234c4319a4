/*
 * Revokes a Google OAuth access or refresh token by posting it to the revoke endpoint. A failed
 * response whose body contains invalid_token counts as done, so an already unusable token does not
 * throw, while other failures do.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.GoogleApi
{
    public static class GoogleOAuthUtil
    {
        public static async Task RevokeToken(string accessOrRefreshToken, CancellationToken cancellationToken)
        {
            using HttpClient httpClient = new HttpClient();
            using HttpResponseMessage response = await httpClient.PostAsync("https://oauth2.googleapis.com/revoke?token=" + accessOrRefreshToken, null, cancellationToken);
            if (!response.IsSuccessStatusCode && response.Content is { } content)
            {
                if ((await content.ReadAsStringAsync()).IndexOf("invalid_token", System.StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return;
                }
            }

            response.EnsureSuccessStatusCode();
        }
    }
}
