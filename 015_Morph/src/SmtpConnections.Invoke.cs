// The Invoke bodies of the SMTP connect closures declared in SmtpConnections.cs.
using MailKit.Net.Smtp;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Ply;
using System.Net.Security;
using System.Runtime.CompilerServices;


static partial class SmtpConnections {

  internal sealed partial class SmtpConnectBody {
    /// <summary>
    /// The certificate is checked by the run's validator; then the client connects to the
    /// connector's SMTP server and port with the chosen socket security.
    /// </summary>
    public override Ply.Ply<Unit> Invoke (Unit v) {
      ValidatorHolder holder = new ValidatorHolder(this.CertificateValidator);
      this.Client.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((sender, certificate, chain, errors) => holder.CertificateValidator.ServerCertificateValidationCallback(sender, certificate, chain, errors));
      TaskAwaiter awaiter = this.Client.ConnectAsync(this.Connector.SmtpServerAddress, this.Connector.SmtpPort, this.SocketOptions, this.Cancellation).GetAwaiter();
      return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new SmtpConnectContinuation(this.Cancellation, this.Connector, this.Client, awaiter));
    }
  }

  internal sealed partial class SmtpConnectContinuation {
    /// <summary>
    /// Once connected, signs in with the connector's credentials; an OAuth2 connector signs in
    /// with its session token.
    /// </summary>
    public override Ply.Ply<Unit> Invoke (Unit v) {
      this.Awaiter.GetResult();
      TaskAwaiter<Unit> awaiter = MailSending.SendMailDetectOAuth2Async(this.Cancellation, this.Connector, this.Client).GetAwaiter();
      return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Unit>, Unit>(ref awaiter, new UnitAwaiterClosure(awaiter));
    }
  }

  internal sealed partial class UnitAwaiterClosure {
    public override Ply.Ply<Unit> Invoke (Unit v) {
      this.Awaiter.GetResult();
      return TplPrimitives.zero;
    }
  }
}
