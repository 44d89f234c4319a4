/*
 * Creates an SmtpClient for an SMTP connector and connects it, returning the client through a
 * task. CreateSmtpClientAsync runs a SmtpClientFactory. The factory checks for cancellation, picks
 * socket options from the connector's encryption setting and creates one client. It then runs a
 * connect body under a try/with, and a final step returns that same client. If the connect body
 * throws, SmtpFailureHandler disposes the client and rethrows, so the caller gets the exception
 * instead of a client. The body and continuation types carry the token, validator, connector,
 * options and client between steps.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Ply;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;


static partial class SmtpConnections {


  /// <summary>
  /// Cancellation is first checked when the factory runs, before any client exists.
  /// </summary>
  internal static Task<SmtpClient> CreateSmtpClientAsync (System.Threading.CancellationToken v, ISslCertificateValidator ad, ISmtpDataConnector @as) {
    return TplPrimitives.runAsTask<SmtpClient>(new SmtpClientFactory(v, ad, @as));
  }

  [Serializable]
  internal sealed partial class SmtpConnectBody : FSharpFunc<Unit, Ply.Ply<Unit>> {
    /// <summary>
    /// Holds all the connect step needs: the token, the certificate validator, the connector
    /// settings, the options chosen by the factory, and the client to act on.
    /// </summary>
    public readonly System.Threading.CancellationToken Cancellation;

    public readonly ISslCertificateValidator CertificateValidator;

    public readonly ISmtpDataConnector Connector;

    public readonly SecureSocketOptions SocketOptions;

    /// <summary>
    /// This is the same client instance held by SmtpFailureHandler and SmtpClientResult, so
    /// connecting, cleanup and the returned value all refer to one object.
    /// </summary>
    public readonly SmtpClient Client;

    [System.Diagnostics.DebuggerNonUserCode]
    internal SmtpConnectBody (System.Threading.CancellationToken v, ISslCertificateValidator ad, ISmtpDataConnector @as, SecureSocketOptions by, SmtpClient cm) {
      this.Cancellation = v;
      this.CertificateValidator = ad;
      this.Connector = @as;
      this.SocketOptions = by;
      this.Client = cm;
    }
  }

  [Serializable]
  internal sealed partial class SmtpConnectContinuation : FSharpFunc<Unit, Ply.Ply<Unit>> {
    /// <summary>
    /// Carries state for the step that resumes after an awaited operation. It keeps the token,
    /// connector and client but not the socket options or validator.
    /// </summary>
    public readonly System.Threading.CancellationToken Cancellation;

    public readonly ISmtpDataConnector Connector;

    public readonly SmtpClient Client;

    /// <summary>
    /// The awaiter for the non-generic task that this continuation resumes from.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public readonly TaskAwaiter Awaiter;

    [System.Diagnostics.DebuggerNonUserCode]
    internal SmtpConnectContinuation (System.Threading.CancellationToken v, ISmtpDataConnector ad, SmtpClient @as, TaskAwaiter by) {
      this.Cancellation = v;
      this.Connector = ad;
      this.Client = @as;
      this.Awaiter = by;
    }
  }

  [Serializable]
  internal sealed partial class UnitAwaiterClosure : FSharpFunc<Unit, Ply.Ply<Unit>> {
    /// <summary>
    /// Holds an awaiter for a Task&lt;Unit&gt; so that a step can resume once that task completes.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public readonly TaskAwaiter<Unit> Awaiter;

    [System.Diagnostics.DebuggerNonUserCode]
    internal UnitAwaiterClosure (TaskAwaiter<Unit> v) {
      this.Awaiter = v;
    }
  }

  /// <summary>
  /// The function run by CreateSmtpClientAsync. It holds the inputs until runAsTask invokes it with
  /// unit.
  /// </summary>
  [Serializable]
  internal sealed class SmtpClientFactory : FSharpFunc<Unit, Ply.Ply<SmtpClient>> {
    public readonly System.Threading.CancellationToken Cancellation;

    public readonly ISslCertificateValidator CertificateValidator;

    public readonly ISmtpDataConnector Connector;

    [System.Diagnostics.DebuggerNonUserCode]
    internal SmtpClientFactory (System.Threading.CancellationToken v, ISslCertificateValidator ad, ISmtpDataConnector @as) {
      this.Cancellation = v;
      this.CertificateValidator = ad;
      this.Connector = @as;
    }

    public override Ply.Ply<SmtpClient> Invoke (Unit v) {
      // This is checked before any client is allocated, so a cancelled request creates nothing and
      // throws OperationCanceledException.
      this.Cancellation.ThrowIfCancellationRequested();
      SecureSocketOptions by;
      // Both SSL and TLS map to StartTls, so the connection always begins unencrypted and is
      // upgraded afterwards. Any other enum value throws before a client is created.
      switch (this.Connector.SmtpEncryption) {
        case Morph.CSContracts.EmailEncryption.None:
          by = SecureSocketOptions.None;
          break;
        case Morph.CSContracts.EmailEncryption.SSL:
        case Morph.CSContracts.EmailEncryption.TLS:
          by = SecureSocketOptions.StartTls;
          break;
        default:
          throw new Exception("impossible");
      }
      SecureSocketOptions ad = by;
      // The client is created before connecting so that the failure handler and the result step
      // can both be given this instance.
      SmtpClient @as = new SmtpClient();
      // combine runs the try/with first and the result step second. For example, if connecting
      // throws, the handler disposes @as and rethrows, and SmtpClientResult never runs.
      return TplPrimitives.combine<SmtpClient>(TplPrimitives.tryWith<Unit>(new SmtpConnectBody(this.Cancellation, this.CertificateValidator, this.Connector, ad, @as), new SmtpFailureHandler(@as)), new SmtpClientResult(@as));
    }
  }

  [Serializable]
  internal sealed class SmtpFailureHandler : FSharpFunc<Exception, Ply.Ply<Unit>> {
    public readonly SmtpClient Client;

    [System.Diagnostics.DebuggerNonUserCode]
    internal SmtpFailureHandler (SmtpClient v) {
      this.Client = v;
    }

    /// <summary>
    /// Dispose comes before the rethrow so the client is released even though the exception
    /// escapes. ExceptionDispatchInfo rethrows the original exception with its original stack
    /// trace.
    /// </summary>
    public override Ply.Ply<Unit> Invoke (Exception v) {
      this.Client.Dispose();
      ExceptionDispatchInfo.Capture(v).Throw();
      return TplPrimitives.zero;
    }
  }

  [CompilationMapping(SourceConstructFlags.Closure)]
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  internal sealed class ValidatorHolder {
    /// <summary>
    /// The certificate validator, stored as a single field in its own object.
    /// </summary>
    public readonly ISslCertificateValidator CertificateValidator;

    public ValidatorHolder (ISslCertificateValidator v) {
      this.CertificateValidator = v;
    }
  }

  [Serializable]
  internal sealed class SmtpClientResult : FSharpFunc<Unit, Ply.Ply<SmtpClient>> {
    public readonly SmtpClient Client;

    [System.Diagnostics.DebuggerNonUserCode]
    internal SmtpClientResult (SmtpClient v) {
      this.Client = v;
    }

    /// <summary>
    /// Returns the client as a completed value. Through combine, this step is reached only after
    /// the connect step finished without an exception.
    /// </summary>
    public override Ply.Ply<SmtpClient> Invoke (Unit v) {
      return new Ply.Ply<SmtpClient>(this.Client);
    }
  }
}
