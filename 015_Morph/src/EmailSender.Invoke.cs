// The Invoke bodies of the SMTP sender's steps declared in EmailSender.cs: open the client
// (with the run's certificate validator on it), send the built message, dispose the attachments
// and disconnect, then close the client.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.Engine.Email;
using Ply;

internal static partial class EmailSender
{
  /// <summary>
  /// Connects and logs in to the connector's SMTP server; the validator decides on the server
  /// certificate. A failed connect or login disposes the client, since the caller never gets it.
  /// </summary>
  internal static async Task<SmtpClient> OpenClientAsync(CancellationToken token, ISslCertificateValidator certValidator, ISmtpDataConnector connector)
  {
    token.ThrowIfCancellationRequested();
    SecureSocketOptions options;
    // SSL and TLS both go through STARTTLS, as the engine's other SMTP connection does.
    switch (connector.SmtpEncryption)
    {
      case EmailEncryption.None:
        options = SecureSocketOptions.None;
        break;
      case EmailEncryption.SSL:
      case EmailEncryption.TLS:
        options = SecureSocketOptions.StartTls;
        break;
      default:
        throw new Exception("Unsupported");
    }
    SmtpClient client = new SmtpClient();
    try
    {
      client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certValidator.ServerCertificateValidationCallback(sender, certificate, chain, errors);
      await client.ConnectAsync(connector.SmtpServerAddress, connector.SmtpPort, options, token);
      client.Authenticate(connector.LoginEmail, connector.Password, token);
    }
    catch (Exception ex)
    {
      client.Dispose();
      ExceptionDispatchInfo.Capture(ex).Throw();
    }
    return client;
  }

  internal sealed partial class CertValidatedSendState
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      TaskAwaiter<SmtpClient> awaiter = OpenClientAsync(CancelToken, CertValidator, Connector).GetAwaiter();
      return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<SmtpClient>, SmtpClient>(ref awaiter, new SmtpConnectContinuation(CancelToken, Connector, Message, awaiter));
    }
  }

  internal sealed partial class SmtpConnectContinuation
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      SmtpClient client = ConnectAwaiter.GetResult();
      return SendAndDisconnect(CancelToken, Connector, Message, client);
    }
  }

  internal sealed partial class SmtpConnectOperation
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      TaskAwaiter awaiter = ((Task)Client.SendAsync(BuildMimeMessage(Message, Connector), CancelToken)).GetAwaiter();
      return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new TaskAwaitContinuation(awaiter));
    }
  }

  internal sealed partial class TaskAwaitContinuation
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      Awaiter.GetResult();
      return TplPrimitives.zero;
    }
  }

  internal sealed partial class ClientCloser
  {
    public override Unit Invoke(Unit unit)
    {
      Client.Dispose();
      return null;
    }
  }
}
