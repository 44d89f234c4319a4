/*
 * Builds the auth cookie that carries a token and writes it to an HTTP response. Build turns a
 * token, its expiry and a keep-signed-in flag into a Cookie, reading the SSL setting from the
 * settings manager on each call. The returned Cookie holds a fixed name, the value and the
 * options, and AppendTo then adds them to a response's cookies.
 */
using Microsoft.AspNetCore.Http;
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.WebConsole.Helper {
    /// <summary>
    /// Builds the cookie configuration used to persist the auth token.
    /// </summary>
    public class TordaNixAuthCookieBuilder : ITordaNixAuthCookieBuilder {
        private readonly ISettingsManager _settingsManager;

        public TordaNixAuthCookieBuilder(
            ISettingsManager settingsManager
        ) {
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// HttpOnly and SameSite=Strict are set on every cookie, and Secure only when UseSSL is on.
        /// Expires is set only when keepSignedIn is true; without Expires the browser keeps the
        /// cookie only for the browser session.
        /// </summary>
        public Cookie Build(string token, DateTime tokenExpiration, bool keepSignedIn) {
            if (token == null) throw new ArgumentNullException(nameof(token));

            var options = new CookieOptions {
                HttpOnly = true,
                SameSite = SameSiteMode.Strict
            };

            if (_settingsManager.CurrentSettings.UseSSL) {
                options.Secure = true;
            }

            if (keepSignedIn) {
                options.Expires = tokenExpiration;
            }

            return new Cookie(
                name: "X-TordaNix-Auth",
                value: token,
                options: options
            );
        }
        /// <summary>
        /// An immutable name, value and options set. Each constructor argument must be non-null.
        /// </summary>
        public sealed class Cookie {
            public Cookie(string name, string value, CookieOptions options) {
                Name = name ?? throw new ArgumentNullException(nameof(name));
                Value = value ?? throw new ArgumentNullException(nameof(value));
                Options = options ?? throw new ArgumentNullException(nameof(options));
            }

            public string Name { get; }
            public string Value { get; }
            public CookieOptions Options { get; }

            /// <summary>
            /// Throws on a null collection; otherwise appends the cookie with its stored options.
            /// </summary>
            public void AppendTo(IResponseCookies cookies) {
                if (cookies == null) throw new ArgumentNullException(nameof(cookies));
                cookies.Append(Name, Value, Options);
            }
        }
    }
}
