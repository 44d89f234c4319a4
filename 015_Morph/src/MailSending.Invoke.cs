// The Invoke bodies of the mail sign-in closures declared in MailSending.cs.
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using MailKit.Security;
using Morph.CSContracts.OAuth2;
using Morph.DataDrivers.OAuth2;
using Ply;

internal static partial class MailSending {
    internal sealed partial class SendMailStep {
        /// <summary>
        /// Signs in with the user name, password and domain of the credentials.
        /// </summary>
        public override Ply<Unit> Invoke(Unit unit) {
            TaskAwaiter awaiter = MailService.AuthenticateAsync(Credentials.GetNetworkCredential(), Token).GetAwaiter();
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new AwaitCompletionStep(awaiter));
        }
    }

    internal sealed partial class AwaitCompletionStep {
        public override Ply<Unit> Invoke(Unit unit) {
            Awaiter.GetResult();
            return TplPrimitives.zero;
        }
    }

    internal sealed partial class ConnectorSessionStep {
        /// <summary>
        /// Reads the connector's session token, then goes on with it.
        /// </summary>
        public override Ply<Unit> Invoke(Unit unit) {
            TaskAwaiter<OAuth2SessionToken> awaiter = Connector.GetSessionToken(true, Token).GetAwaiter();
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<OAuth2SessionToken>, OAuth2SessionToken>(ref awaiter, new OAuth2SendStep(Token, Credentials, MailService, Connector, awaiter));
        }
    }

    internal sealed partial class OAuth2SendStep {
        public override Ply<Unit> Invoke(Unit unit) {
            return SendMailWithToken(Token, Credentials, MailService, Connector, TokenAwaiter.GetResult());
        }
    }

    internal sealed partial class SessionTokenSendStep {
        /// <summary>
        /// A token without an access token, or one due for a refresh, is refreshed first; a failed
        /// refresh stops the sign-in with its message. The sign-in then reads the stored token.
        /// </summary>
        public override Ply<Unit> Invoke(Unit unit) {
            if (SessionToken.AccessToken == null || SessionToken.IsTokenRefreshRequired()) {
                TaskAwaiter<OAuth2SessionResult> awaiter = new OAuth2Refresher(Connector).ObtainAccessTokenAsync(SessionToken, Token).GetAwaiter();
                return TplPrimitives.combine<Unit>(
                    TplPrimitives.Binder<Unit>.Await<TaskAwaiter<OAuth2SessionResult>, OAuth2SessionResult>(ref awaiter, new SessionResultAwaitStep(awaiter)),
                    new ConnectorMailStep(Token, Credentials, MailService, Connector));
            }
            return TplPrimitives.combine<Unit>(TplPrimitives.zero, new ConnectorMailStep(Token, Credentials, MailService, Connector));
        }
    }

    internal sealed partial class SessionResultAwaitStep {
        public override Ply<Unit> Invoke(Unit unit) {
            return ValidateSessionResult(ResultAwaiter.GetResult());
        }
    }

    internal sealed partial class ConnectorMailStep {
        public override Ply<Unit> Invoke(Unit unit) {
            TaskAwaiter<OAuth2SessionToken> awaiter = Connector.GetSessionToken(true, Token).GetAwaiter();
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<OAuth2SessionToken>, OAuth2SessionToken>(ref awaiter, new OAuth2TokenAwaitStep(Token, Credentials, MailService, awaiter));
        }
    }

    internal sealed partial class OAuth2TokenAwaitStep {
        /// <summary>
        /// Signs in through OAuth2 with the login e-mail and the session's access token.
        /// </summary>
        public override Ply<Unit> Invoke(Unit unit) {
            OAuth2SessionToken sessionToken = TokenAwaiter.GetResult();
            TaskAwaiter awaiter = MailService.AuthenticateAsync(new SaslMechanismOAuth2(Credentials.LoginEmail, sessionToken.AccessToken), Token).GetAwaiter();
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new AwaitSendStep(awaiter));
        }
    }

    internal sealed partial class AwaitSendStep {
        public override Ply<Unit> Invoke(Unit unit) {
            Awaiter.GetResult();
            return TplPrimitives.zero;
        }
    }
}
