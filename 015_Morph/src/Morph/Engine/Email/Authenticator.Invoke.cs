// The Invoke bodies of the sign-in closures declared in Authenticator.cs.
using Morph.CSContracts.OAuth2;
using Morph.DataDrivers.OAuth2;
using MailKit.Security;
using Ply;
using static Ply.TplPrimitives;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Email
{
    static partial class Authenticator
    {
        partial class AuthenticateClosure
        {
            /// <summary>
            /// Signs in with the connector's login e-mail, password and domain.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unit)
            {
                TaskAwaiter awaiter = client.AuthenticateAsync(connector.GetNetworkCredential(), cancellationToken).GetAwaiter();
                return Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new AwaitTaskClosure(awaiter));
            }
        }

        partial class AwaitTaskClosure
        {
            public override Ply<Unit> Invoke(Unit unit)
            {
                awt.GetResult();
                return zero;
            }
        }

        partial class OAuth2Closure
        {
            /// <summary>
            /// Reads the connector's session token, then signs in with it.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unit)
            {
                TaskAwaiter<OAuth2SessionToken> awaiter = c.GetSessionToken(true, cancellationToken).GetAwaiter();
                return Binder<Unit>.Await<TaskAwaiter<OAuth2SessionToken>, OAuth2SessionToken>(ref awaiter, new OAuth2TokenAwaitClosure(cancellationToken, connector, client, c, awaiter));
            }
        }

        partial class OAuth2TokenAwaitClosure
        {
            public override Ply<Unit> Invoke(Unit unit)
            {
                return authenticate(cancellationToken, connector, client, c, awt.GetResult());
            }
        }

        partial class TokenClosure
        {
            /// <summary>
            /// A token without an access token, or one due for a refresh, is refreshed first; a
            /// failed refresh stops the sign-in with its message. The sign-in then reads the stored
            /// token.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unit)
            {
                if (_arg1.AccessToken == null || _arg1.IsTokenRefreshRequired())
                {
                    TaskAwaiter<OAuth2SessionResult> awaiter = new OAuth2Refresher(c).ObtainAccessTokenAsync(_arg1, cancellationToken).GetAwaiter();
                    return combine(
                        Binder<Unit>.Await<TaskAwaiter<OAuth2SessionResult>, OAuth2SessionResult>(ref awaiter, new SessionResultAwaitClosure(awaiter)),
                        new OAuth2ContinuationClosure(cancellationToken, connector, client, c));
                }
                return combine(zero, new OAuth2ContinuationClosure(cancellationToken, connector, client, c));
            }
        }

        partial class SessionResultAwaitClosure
        {
            public override Ply<Unit> Invoke(Unit unit)
            {
                return checkSessionResult(awt.GetResult());
            }
        }

        partial class OAuth2ContinuationClosure
        {
            public override Ply<Unit> Invoke(Unit unit)
            {
                TaskAwaiter<OAuth2SessionToken> awaiter = c.GetSessionToken(true, cancellationToken).GetAwaiter();
                return Binder<Unit>.Await<TaskAwaiter<OAuth2SessionToken>, OAuth2SessionToken>(ref awaiter, new TokenAwaitClosure(cancellationToken, connector, client, awaiter));
            }
        }

        partial class TokenAwaitClosure
        {
            /// <summary>
            /// Signs in through OAuth2 with the login e-mail and the session's access token.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unit)
            {
                OAuth2SessionToken sessionToken = awt.GetResult();
                TaskAwaiter awaiter = client.AuthenticateAsync(new SaslMechanismOAuth2(connector.LoginEmail, sessionToken.AccessToken), cancellationToken).GetAwaiter();
                return Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new TaskAwaitClosure(awaiter));
            }
        }

        partial class TaskAwaitClosure
        {
            public override Ply<Unit> Invoke(Unit unit)
            {
                awt.GetResult();
                return zero;
            }
        }
    }
}
