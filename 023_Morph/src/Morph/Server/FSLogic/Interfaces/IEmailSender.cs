/*
 * Declares two ways to hand over an email: EnqueueEmail, which returns nothing, and awaitable
 * SendDirect with explicit provider configuration.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Mail;
using System.Threading.Tasks;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Sends emails
/// </summary>
public interface IEmailSender
{
     void EnqueueEmail(Email email);
     Task SendDirect(Email email, EmailProviderConfigBase providerConfig, FSharpOption<EmailSendingCommon> common);
}
