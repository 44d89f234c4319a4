/*
 * Declares what a queued handler of RenderAndEnqueueEmailCommand keeps: a template rendering
 * service, an email sender and an integer HandlingTimeoutSeconds.
 */
using System;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.EmailModels.TaskResult;
using Morph.Server.FSLogic.Models.EmailModels.UserAssignment;
using Morph.Server.FSLogic.Models.Mail;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Commands;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.CommandHandlers;

[Serializable]
public class RenderAndEnqueueEmailCommandHandler : EventBusHandlers.QueuedSingleEventHandlerBase<RenderAndEnqueueEmailCommand>
{
    internal IEmailTemplateRenderingService renderingService;

    internal IEmailSender emailSender;

    internal int HandlingTimeoutSeconds;
}
