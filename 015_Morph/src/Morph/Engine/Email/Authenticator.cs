/*
 * Authenticates a mail client for an email data connector. It takes an OAuth2 path when the
 * connector implements IOAuth2DataConnector and reports IsOAuth2AuthType, and a plain path
 * otherwise. Each path hands a closure object to Ply's runAsTask and returns the result as a
 * Task<Unit>. The closures derive from FSharpFunc<Unit, Ply<Unit>> and carry their state in public
 * fields: the cancellation token, connector and client, plus the OAuth2 connector or a TaskAwaiter
 * where needed. The token overload rejects a null token before chaining TokenClosure, and
 * checkSessionResult turns an OAuth2SessionResult into success or an exception.
 */
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.DataConnectors;
using MailKit;
using Ply;
using static Ply.TplPrimitives;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Email
{
    static partial class Authenticator
    {
        /// <summary>
        /// OAuth2 entry, reached from the dispatcher below only after the IsOAuth2AuthType check
        /// has passed; all OAuth2 work runs from OAuth2Closure.
        /// </summary>
        internal static Task<Unit> authenticate(
            CancellationToken cancellationToken, EmailDataConnector connector, IMailService client, IOAuth2DataConnector c)
        {
            return TplPrimitives.runAsTask<Unit>(new OAuth2Closure(cancellationToken, connector, client, c));
        }

        /// <summary>
        /// The Unit parameter exists only to tell this plain-path overload apart from the OAuth2
        /// one; its value is never read.
        /// </summary>
        internal static Task<Unit> authenticate(
            CancellationToken cancellationToken, EmailDataConnector connector, IMailService client, Unit _noarg)
        {
            return TplPrimitives.runAsTask<Unit>(new AuthenticateClosure(cancellationToken, connector, client));
        }

        /// <summary>
        /// Returns a Ply rather than a Task so it can be composed into a larger Ply computation. A
        /// null token throws from this call itself, before any Ply step is built.
        /// </summary>
        internal static Ply<Unit> authenticate(CancellationToken cancellationToken, EmailDataConnector connector, IMailService client, IOAuth2DataConnector c, OAuth2SessionToken token)
        {
            Ply<Unit> x;
            if ((token) != null)
            {
                // zero is Ply's empty step; combine sequences it ahead of the TokenClosure
                // continuation, which receives the checked token.
                x = zero;
            }
            else
            {
                throw new Exception("Token cannot be null.");
            }
            return combine(x, new TokenClosure(cancellationToken, connector, client, c, token));
        }

        /// <summary>
        /// Maps an Ok result to zero so the computation continues. An Error throws an exception
        /// carrying its Message. Any other case, including a null result (both as-casts yield
        /// null), reaches the final throw with the null-token message.
        /// </summary>
        internal static Ply<Unit> checkSessionResult(OAuth2SessionResult result)
        {
            var ok = result as OAuth2SessionResult.Ok;
            if (ok != null)
            {
                return zero;
            }
            var error = result as OAuth2SessionResult.Error;
            if (error != null)
            {
                var message = error.Message;

                throw new Exception(message);
            }

            throw new Exception("Token cannot be null.");
        }

        /// <summary>
        /// Chooses the path at runtime: a connector that doesn't implement IOAuth2DataConnector, or
        /// implements it with IsOAuth2AuthType false, takes the plain path; only one that
        /// implements it and reports true takes the OAuth2 path.
        /// </summary>
        internal static Task<Unit> authenticate(CancellationToken cancellationToken, EmailDataConnector connector, IMailService client)
        {
            var oauth2Connector = connector as IOAuth2DataConnector;
            if (oauth2Connector != null)
            {
                if (oauth2Connector.IsOAuth2AuthType)
                {
                    // The same connector object is passed twice, once as EmailDataConnector and
                    // once as its IOAuth2DataConnector view.
                    return authenticate(cancellationToken, connector, client, oauth2Connector);
                }
            }
            // The cast to Unit is needed because a bare null would match both this overload and
            // the IOAuth2DataConnector one, making the call ambiguous.
            return authenticate(cancellationToken, connector, client, (Unit)null);
        }

        [Serializable]
        internal sealed partial class AuthenticateClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Plain-path state, copied from the arguments of the dispatcher's plain branch.
            /// </summary>
            public CancellationToken cancellationToken;

            public EmailDataConnector connector;

            public IMailService client;

            internal AuthenticateClosure(CancellationToken cancellationToken, EmailDataConnector connector, IMailService client)
            {
                this.cancellationToken = cancellationToken;
                this.connector = connector;
                this.client = client;
            }
        }

        [Serializable]
        internal sealed partial class AwaitTaskClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Holds the awaiter of a task with no result value.
            /// </summary>
            public TaskAwaiter awt;

            internal AwaitTaskClosure(TaskAwaiter awaiter)
            {
                awt = awaiter;
            }
        }

        [Serializable]
        internal sealed partial class OAuth2Closure : FSharpFunc<Unit, Ply<Unit>>
        {
            public CancellationToken cancellationToken;

            public EmailDataConnector connector;

            public IMailService client;

            /// <summary>
            /// Holds the same object as connector, typed through the OAuth2 interface.
            /// </summary>
            public IOAuth2DataConnector c;

            internal OAuth2Closure(CancellationToken cancellationToken, EmailDataConnector connector, IMailService client, IOAuth2DataConnector oauth2Connector)
            {
                this.cancellationToken = cancellationToken;
                this.connector = connector;
                this.client = client;
                c = oauth2Connector;
            }
        }

        [Serializable]
        internal sealed partial class OAuth2TokenAwaitClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            public CancellationToken cancellationToken;

            public EmailDataConnector connector;

            public IMailService client;

            public IOAuth2DataConnector c;

            /// <summary>
            /// Awaiter for a pending OAuth2SessionToken; the other fields carry the context
            /// alongside it.
            /// </summary>
            public TaskAwaiter<OAuth2SessionToken> awt;

            internal OAuth2TokenAwaitClosure(CancellationToken cancellationToken, EmailDataConnector connector, IMailService client, IOAuth2DataConnector oauth2Connector, TaskAwaiter<OAuth2SessionToken> awaiter)
            {
                this.cancellationToken = cancellationToken;
                this.connector = connector;
                this.client = client;
                c = oauth2Connector;
                awt = awaiter;
            }
        }

        [Serializable]
        internal sealed partial class TokenClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            public CancellationToken cancellationToken;

            public EmailDataConnector connector;

            public IMailService client;

            public IOAuth2DataConnector c;

            /// <summary>
            /// On the path through the token overload, this token has already been checked for
            /// null.
            /// </summary>
            public OAuth2SessionToken _arg1;

            internal TokenClosure(CancellationToken cancellationToken, EmailDataConnector connector, IMailService client, IOAuth2DataConnector oauth2Connector, OAuth2SessionToken token)
            {
                this.cancellationToken = cancellationToken;
                this.connector = connector;
                this.client = client;
                c = oauth2Connector;
                _arg1 = token;
            }
        }

        [Serializable]
        internal sealed partial class SessionResultAwaitClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Awaiter for a pending OAuth2SessionResult, whose value checkSessionResult is built
            /// to judge.
            /// </summary>
            public TaskAwaiter<OAuth2SessionResult> awt;

            internal SessionResultAwaitClosure(TaskAwaiter<OAuth2SessionResult> awaiter)
            {
                awt = awaiter;
            }
        }

        [Serializable]
        internal sealed partial class OAuth2ContinuationClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            public CancellationToken cancellationToken;

            public EmailDataConnector connector;

            public IMailService client;

            public IOAuth2DataConnector c;

            /// <summary>
            /// Captures the same four values as OAuth2Closure, without any awaiter.
            /// </summary>
            internal OAuth2ContinuationClosure(CancellationToken cancellationToken, EmailDataConnector connector, IMailService client, IOAuth2DataConnector oauth2Connector)
            {
                this.cancellationToken = cancellationToken;
                this.connector = connector;
                this.client = client;
                c = oauth2Connector;
            }
        }

        [Serializable]
        internal sealed partial class TokenAwaitClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            public CancellationToken cancellationToken;

            public EmailDataConnector connector;

            public IMailService client;

            /// <summary>
            /// Unlike OAuth2TokenAwaitClosure, this closure keeps no IOAuth2DataConnector field,
            /// only the connector, client, token and awaiter.
            /// </summary>
            public TaskAwaiter<OAuth2SessionToken> awt;

            internal TokenAwaitClosure(CancellationToken cancellationToken, EmailDataConnector connector, IMailService client, TaskAwaiter<OAuth2SessionToken> awaiter)
            {
                this.cancellationToken = cancellationToken;
                this.connector = connector;
                this.client = client;
                awt = awaiter;
            }
        }

        [Serializable]
        internal sealed partial class TaskAwaitClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Same shape as AwaitTaskClosure: a single awaiter of a task with no result value.
            /// </summary>
            public TaskAwaiter awt;

            internal TaskAwaitClosure(TaskAwaiter awaiter)
            {
                awt = awaiter;
            }
        }
    }
}
