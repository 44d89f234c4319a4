/*
 * Carries an email template and an optional recipient array. The constructor stores both
 * unchanged, and None (null in C#) leaves the recipients unspecified.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.EmailModels;

namespace Morph.Server.FSLogic.Commands;

[Serializable]
public class RenderAndEnqueueEmailCommand : CommandBase
{
    internal FSharpOption<Models.Mail.EmailRecipient[]> recipients;

    internal EmailTemplate emailTemplate;

    public RenderAndEnqueueEmailCommand(EmailTemplate emailTemplate, FSharpOption<Models.Mail.EmailRecipient[]> recipients)
    {
        this.emailTemplate = emailTemplate;
        this.recipients = recipients;
    }
}
