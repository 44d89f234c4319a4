/*
 * An authorization URL and the UTC time at which it expires.
 */
using System;

namespace Morph.WebHook.ApiModels.WebHook
{
    public class AuthorizationUrlResponse
    {
        public string Url { get; set; }

        public DateTime ExpiresAtUtc { get; set; }
    }
}
