/*
 * Parse sorts a redirect target string into one of three nested RedirectTo kinds: no target, an
 * absolute URL, or any other text kept as given. Callers read RedirectUrl on each kind, and the
 * Url kind also exposes the parsed System.Uri.
 */
using System;

namespace Morph.CSContracts.OAuth2
{
    /// <summary>
    /// Describes where the provider will send the user after authorization.
    /// </summary>
    public abstract class RedirectTo
    {
        public abstract string RedirectUrl { get; }

        protected RedirectTo()
        {
        }

        /// <summary>
        /// Order matters. Null or empty input becomes None before TryCreate runs, and anything that
        /// fails absolute parsing, such as a relative path like "callback", falls through to
        /// UrnIetfApp with its text unchanged.
        /// </summary>
        public static RedirectTo Parse(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return new None();
            }

            System.Uri uri;
            if (System.Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return new Url(url, uri);
            }

            return new UrnIetfApp(url);
        }

        public sealed class None : RedirectTo
        {
            public None()
            {
            }

            public override string RedirectUrl
            {
                get { return null; }
            }
        }

        public sealed class Url : RedirectTo
        {
            private readonly string _rawUrl;
            private readonly System.Uri _uri;

            /// <summary>
            /// rawUrl is stored unchecked and returned as RedirectUrl, so the caller's exact
            /// spelling is kept next to the parsed Uri; uri itself must be non-null.
            /// </summary>
            public Url(string rawUrl, System.Uri uri)
            {
                _rawUrl = rawUrl;
                _uri = uri ?? throw new ArgumentNullException(nameof(uri));
            }

            public System.Uri Uri
            {
                get { return _uri; }
            }

            public override string RedirectUrl
            {
                get { return _rawUrl; }
            }
        }

        public sealed class UrnIetfApp : RedirectTo
        {
            private readonly string _redirectUrl;

            public UrnIetfApp(string redirectUrl)
            {
                _redirectUrl = redirectUrl;
            }

            public override string RedirectUrl
            {
                get { return _redirectUrl; }
            }
        }
    }
}
