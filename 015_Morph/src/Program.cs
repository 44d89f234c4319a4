/*
 * Connects an IMAP client asynchronously using Ply task primitives, where each step is a closure
 * object (an FSharpFunc) holding the values it captured. ConnectImapAsync builds the first step
 * and runs it as a Task. ImapConnectFlow creates the client, runs authentication under a try-with
 * whose handler disposes the client and rethrows, and then yields the client. The awaiter-state
 * classes carry a pending awaiter plus captured values across a suspension point.
 * ProcessingException has no fields; its message comes from a string lookup, and its equality
 * treats all instances alike.
 */
using System;
using System.Collections;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

/// <summary>
/// An exception with no data of its own, so equality and hashing depend only on the type.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.Exception)]
internal sealed class ProcessingException : System.Exception, System.Collections.IStructuralEquatable
{
    internal ProcessingException() { }
    protected ProcessingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info, context) { }
    public override string Message
    {
        get
        {
            // Looks up a printf-style format string and applies it to this exception, so the text
            // is produced on each read.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProcessingException, string>>(new PrintfFormat<FSharpFunc<ProcessingException, string>, Unit, string, string, ProcessingException>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }
    }
    public int GetHashCode(System.Collections.IEqualityComparer comparer) {
      // The hash is always 0 whatever comparer is passed, which agrees with Equals treating every
      // ProcessingException as equal.
      return this == null ? 0 : 0;
                                                                            }
    public override int GetHashCode() {
      return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
                                      }
    internal bool IsCompatible(System.Exception other, System.Collections.IEqualityComparer comparer) {
      // Any non-null ProcessingException counts as compatible, so two distinct instances compare
      // equal.
      return this == null && other == null
               ? true
               : this != null && (other != null && other is ProcessingException);
                                                                       }
    public bool Equals(object other, System.Collections.IEqualityComparer comparer) {
      var obj = this;
      // A null or non-Exception argument fails the pattern and yields false without consulting the
      // comparer.
      return other is System.Exception notNull && obj.IsCompatible(notNull, comparer);
    }
    internal bool IsCompatible(System.Exception other) {
      return this == null && other == null
               ? true
               : this != null && (other != null && other is ProcessingException);
                                                                       }
    /// <summary>
    /// Same rule as the comparer overload: equal exactly when other is a ProcessingException.
    /// </summary>
    public override bool Equals(object other) { var obj = this; return other is System.Exception notNull && obj.IsCompatible(notNull); }
}

[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static partial class ImapConnector
{
    /// <summary>
    /// Turns on UTF-8 only when the server advertised UTF8Accept, so servers without it are left
    /// untouched.
    /// </summary>
    internal static Ply.Ply<Unit> EnableUtf8IfSupported(ImapClient client, Unit unit)
    {
        ImapCapabilities capabilities = client.Capabilities;
        // A default token means the EnableUTF8 call cannot be cancelled.
        CancellationToken token = default(CancellationToken);
        if (capabilities.HasFlag(ImapCapabilities.UTF8Accept))
        {
            client.EnableUTF8(token);
        }
        // Returns an already-completed unit step, so a caller composing this step never suspends
        // on it.
        return Ply.TplPrimitives.zero;
    }

    /// <summary>
    /// The overload with a logger passes it to the ImapClient constructor; the work starts through
    /// runAsTask on a ImapConnectFlow.
    /// </summary>
    internal static Task<ImapClient> ConnectImapAsync(CancellationToken token, IProtocolLogger logger, ISslCertificateValidator validator, IImapDataConnector connector)
    {
        return Ply.TplPrimitives.runAsTask<ImapClient>(new ImapConnectFlow(token, logger, validator, connector));
    }

    /// <summary>
    /// The overload without a logger hands its token, validator and connector to ImapConnectStart
    /// instead.
    /// </summary>
    internal static Task<ImapClient> ConnectImapAsync(CancellationToken token, ISslCertificateValidator validator, IImapDataConnector connector)
    {
        return Ply.TplPrimitives.runAsTask<ImapClient>(new ImapConnectStart(token, validator, connector));
    }

    /// <summary>
    /// The first step of a logged connect; its fields are the captured arguments of
    /// ConnectImapAsync.
    /// </summary>
    [Serializable]
    internal sealed class ImapConnectFlow : FSharpFunc<Unit, Ply.Ply<ImapClient>>
    {
        public CancellationToken Token;
        public IProtocolLogger Logger;
        public ISslCertificateValidator Validator;
        public IImapDataConnector Connector;

        internal ImapConnectFlow(CancellationToken token, IProtocolLogger logger, ISslCertificateValidator validator, IImapDataConnector connector)
        {
            Token = token;
            Logger = logger;
            Validator = validator;
            Connector = connector;
        }

        public override Ply.Ply<ImapClient> Invoke(Unit unit)
        {
            // Cancellation is checked before the client exists, so an early cancel leaves nothing
            // to dispose.
            Token.ThrowIfCancellationRequested();
            // The client is created outside the try-with so the failure handler can reach the same
            // instance.
            ImapClient client = new ImapClient(Logger);
            // Authentication runs first; only if it completes does combine move on to
            // ImapClientResult, which hands back the client.
            return Ply.TplPrimitives.combine<ImapClient>(
                Ply.TplPrimitives.tryWith<Unit>(new ImapAuthenticateFlow(Token, Validator, Connector, client), new ImapFailureHandler(client)),
                new ImapClientResult(client));
        }
    }

    [Serializable]
    internal sealed partial class ImapConnectAwaiterState : FSharpFunc<Unit, Ply.Ply<ImapClient>>
    {
        /// <summary>
        /// Holds the pending connect awaiter so its result can be read after resumption.
        /// </summary>
        public TaskAwaiter<ImapClient> Awaiter;

        internal ImapConnectAwaiterState(TaskAwaiter<ImapClient> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// The final step of a connect: wraps the already-authenticated client as the step's result.
    /// </summary>
    [Serializable]
    internal sealed class ImapClientResult : FSharpFunc<Unit, Ply.Ply<ImapClient>>
    {
        public ImapClient Client;

        internal ImapClientResult(ImapClient client)
        {
            Client = client;
        }

        public override Ply.Ply<ImapClient> Invoke(Unit unit)
        {
            return new Ply.Ply<ImapClient>(Client);
        }
    }

    [Serializable]
    internal sealed partial class ImapConnectStart : FSharpFunc<Unit, Ply.Ply<ImapClient>>
    {
        public CancellationToken Token;
        public ISslCertificateValidator Validator;
        public IImapDataConnector Connector;

        internal ImapConnectStart(CancellationToken token, ISslCertificateValidator validator, IImapDataConnector connector)
        {
            Token = token;
            Validator = validator;
            Connector = connector;
        }
    }

    /// <summary>
    /// Adapts an ISslCertificateValidator to the delegate shape used for server certificate checks.
    /// </summary>
    [Serializable]
    internal sealed class CertificateValidationHandler
    {
        public ISslCertificateValidator Validator;

        public CertificateValidationHandler(ISslCertificateValidator validator)
        {
            Validator = validator;
        }

        internal bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The accept/reject decision rests entirely on the validator's callback.
            return Validator.ServerCertificateValidationCallback(sender, certificate, chain, sslPolicyErrors);
        }
    }

    [Serializable]
    internal sealed partial class ImapEnableUtf8State : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        /// <summary>
        /// Carries the client and the pending awaiter across the UTF-8 enable step.
        /// </summary>
        public ImapClient Client;
        public TaskAwaiter<Unit> Awaiter;

        internal ImapEnableUtf8State(ImapClient client, TaskAwaiter<Unit> awaiter)
        {
            Client = client;
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ImapDisconnectState : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        /// <summary>
        /// Keeps the token, connector, client and awaiter together for a disconnect step that
        /// resumes later.
        /// </summary>
        public CancellationToken Token;
        public IImapDataConnector Connector;
        public ImapClient Client;
        public TaskAwaiter Awaiter;

        internal ImapDisconnectState(CancellationToken token, IImapDataConnector connector, ImapClient client, TaskAwaiter awaiter)
        {
            Token = token;
            Connector = connector;
            Client = client;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// The with-branch for authentication: on any failure the half-set-up client is released before
    /// the error propagates.
    /// </summary>
    [Serializable]
    internal sealed class ImapFailureHandler : FSharpFunc<Exception, Ply.Ply<Unit>>
    {
        public ImapClient Client;

        internal ImapFailureHandler(ImapClient client)
        {
            Client = client;
        }

        public override Ply.Ply<Unit> Invoke(Exception exception)
        {
            // Disposing first keeps a failed connect from leaking the client's connection.
            Client.Dispose();
            // Rethrowing via ExceptionDispatchInfo keeps the original stack trace; Throw never
            // returns, so the return below only satisfies the signature.
            ExceptionDispatchInfo.Capture(exception).Throw();
            return Ply.TplPrimitives.zero;
        }
    }

    [Serializable]
    internal sealed partial class ImapAuthenticateFlow : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        /// <summary>
        /// Captures the connect inputs plus the client built by ImapConnectFlow, so authentication
        /// and the failure handler act on one instance.
        /// </summary>
        public CancellationToken Token;
        public ISslCertificateValidator Validator;
        public IImapDataConnector Connector;
        public ImapClient Client;

        internal ImapAuthenticateFlow(CancellationToken token, ISslCertificateValidator validator, IImapDataConnector connector, ImapClient client)
        {
            Token = token;
            Validator = validator;
            Connector = connector;
            Client = client;
        }
    }
}
