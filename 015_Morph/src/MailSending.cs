using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using MailKit;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;
using Ply;

internal static partial class MailSending {
    /// <summary>
    /// Ok yields a completed unit step. Error is rethrown carrying its own message. Any other case,
    /// including null, throws a fixed looked-up message.
    /// </summary>
    internal static Ply<Unit> ValidateSessionResult(OAuth2SessionResult result) {
        if (result is OAuth2SessionResult.Ok) {
            return TplPrimitives.zero;
        }
        if (result is OAuth2SessionResult.Error) {
            var error = (OAuth2SessionResult.Error)result;
            string message = error.Message;
            throw new Exception(message);
        }
        throw new Exception(StringLookup.LookupString(-1667697258));
    }

    internal static Ply<Unit> SendMailWithToken(CancellationToken token, IHasEmailCredentials credentials, MailKit.IMailService mailService, IOAuth2DataConnector connector, OAuth2SessionToken sessionToken) {
        // A null session token is rejected up front, before any step is built that would carry it
        // into the send.
        if (sessionToken == null) throw new Exception(StringLookup.LookupString(-1667697219));
        // Combining with zero starts the Ply chain as an already-completed step, so the send step
        // is what actually runs.
        return TplPrimitives.combine<Unit>(TplPrimitives.zero, new SessionTokenSendStep(token, credentials, mailService, connector, sessionToken));
    }

    internal static Task<Unit> SendMailAsync(CancellationToken token, IHasEmailCredentials credentials, MailKit.IMailService mailService, IOAuth2DataConnector connector) {
        return TplPrimitives.runAsTask<Unit>(new ConnectorSessionStep(token, credentials, mailService, connector));
    }

    internal static Task<Unit> SendMailWithoutConnectorAsync(CancellationToken token, IHasEmailCredentials credentials, MailKit.IMailService mailService, Unit unit) {
        return TplPrimitives.runAsTask<Unit>(new SendMailStep(token, credentials, mailService));
    }

    /// <summary>
    /// Entry point that picks the OAuth2 or the plain path from the credentials object.
    /// </summary>
    internal static Task<Unit> SendMailDetectOAuth2Async(CancellationToken token, IHasEmailCredentials credentials, MailKit.IMailService mailService) {
        var connector = credentials as IOAuth2DataConnector;
        // Credentials that implement IOAuth2DataConnector but have IsOAuth2AuthType false are sent
        // through the plain path with no session token.
        if (connector != null && connector.IsOAuth2AuthType) {
            return SendMailAsync(token, credentials, mailService, connector);
        }
        // The Unit argument is passed as null, which is how F# represents unit at runtime.
        return SendMailWithoutConnectorAsync(token, credentials, mailService, null);
    }

    [Serializable]
    internal sealed partial class SessionResultAwaitStep : FSharpFunc<Unit, Ply<Unit>> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<OAuth2SessionResult> ResultAwaiter;

        internal SessionResultAwaitStep(TaskAwaiter<OAuth2SessionResult> resultAwaiter) {
            ResultAwaiter = resultAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class OAuth2SendStep : FSharpFunc<Unit, Ply<Unit>> {
        public CancellationToken Token;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<OAuth2SessionToken> TokenAwaiter;

        public IHasEmailCredentials Credentials;

        public MailKit.IMailService MailService;

        public IOAuth2DataConnector Connector;

        internal OAuth2SendStep(CancellationToken token, IHasEmailCredentials credentials, MailKit.IMailService mailService, IOAuth2DataConnector connector, TaskAwaiter<OAuth2SessionToken> tokenAwaiter) {
            Token = token;
            Credentials = credentials;
            MailService = mailService;
            Connector = connector;
            TokenAwaiter = tokenAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class SendMailStep : FSharpFunc<Unit, Ply<Unit>> {
        public CancellationToken Token;

        public IHasEmailCredentials Credentials;

        public MailKit.IMailService MailService;

        internal SendMailStep(CancellationToken token, IHasEmailCredentials credentials, MailKit.IMailService mailService) {
            Token = token;
            Credentials = credentials;
            MailService = mailService;
        }
    }

    [Serializable]
    internal sealed partial class AwaitCompletionStep : FSharpFunc<Unit, Ply<Unit>> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter Awaiter;

        internal AwaitCompletionStep(TaskAwaiter awaiter) {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class SessionTokenSendStep : FSharpFunc<Unit, Ply<Unit>> {
        public CancellationToken Token;

        public IHasEmailCredentials Credentials;

        public MailKit.IMailService MailService;

        public IOAuth2DataConnector Connector;

        public OAuth2SessionToken SessionToken;

        internal SessionTokenSendStep(CancellationToken token, IHasEmailCredentials credentials, MailKit.IMailService mailService, IOAuth2DataConnector connector, OAuth2SessionToken sessionToken) {
            Token = token;
            Credentials = credentials;
            MailService = mailService;
            Connector = connector;
            SessionToken = sessionToken;
        }
    }

    [Serializable]
    internal sealed partial class OAuth2TokenAwaitStep : FSharpFunc<Unit, Ply<Unit>> {
        public CancellationToken Token;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<OAuth2SessionToken> TokenAwaiter;

        public IHasEmailCredentials Credentials;

        public MailKit.IMailService MailService;

        internal OAuth2TokenAwaitStep(CancellationToken token, IHasEmailCredentials credentials, MailKit.IMailService mailService, TaskAwaiter<OAuth2SessionToken> tokenAwaiter) {
            Token = token;
            Credentials = credentials;
            MailService = mailService;
            TokenAwaiter = tokenAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class AwaitSendStep : FSharpFunc<Unit, Ply<Unit>> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter Awaiter;

        internal AwaitSendStep(TaskAwaiter awaiter) {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ConnectorMailStep : FSharpFunc<Unit, Ply<Unit>> {
        public CancellationToken Token;

        public IHasEmailCredentials Credentials;

        public MailKit.IMailService MailService;

        public IOAuth2DataConnector Connector;

        internal ConnectorMailStep(CancellationToken token, IHasEmailCredentials credentials, MailKit.IMailService mailService, IOAuth2DataConnector connector) {
            Token = token;
            Credentials = credentials;
            MailService = mailService;
            Connector = connector;
        }
    }

    [Serializable]
    internal sealed partial class ConnectorSessionStep : FSharpFunc<Unit, Ply<Unit>> {
        public CancellationToken Token;

        public IHasEmailCredentials Credentials;

        public MailKit.IMailService MailService;

        public IOAuth2DataConnector Connector;

        internal ConnectorSessionStep(CancellationToken token, IHasEmailCredentials credentials, MailKit.IMailService mailService, IOAuth2DataConnector connector) {
            Token = token;
            Credentials = credentials;
            MailService = mailService;
            Connector = connector;
        }
    }
}
