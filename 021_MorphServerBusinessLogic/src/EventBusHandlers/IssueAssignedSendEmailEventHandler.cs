/*
 * Sends a notification email to the person an issue was assigned to. HandleAsync walks a chain of
 * early exits, then builds an IssueAssignedEmailModel with the assignee's name, the issue details
 * and a link to the issue. It then enqueues a RenderAndEnqueueEmailCommand on the event bus
 * instead of sending mail itself.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Boards.Issues.Events;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Commands;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.EmailModels;
using Morph.Server.FSLogic.Models.Mail;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

public sealed class IssueAssignedSendEmailEventHandler : QueuedSingleEventHandlerBase<IssueAssignedEvent>
{
    private readonly IEmailSendingSettingsResolver _emailSendingResolver;
    private readonly IUsersQueryService _usersQueryService;
    private readonly IEventBusService _eventBus;

    public IssueAssignedSendEmailEventHandler(IMailboxQueue<IssueAssignedEvent> queue, IServerLogger logger,
        IEventBusService eventBus, IEmailSendingSettingsResolver emailSendingResolver, IUsersQueryService usersQueryService)
        : base(queue, logger, eventBus)
    {
        _emailSendingResolver = emailSendingResolver;
        _usersQueryService = usersQueryService;
        _eventBus = eventBus;
    }

    public override async Task HandleAsync(IssueAssignedEvent message)
    {
        // Without configured mail nothing is sent and the event is simply consumed.
        if (!_emailSendingResolver.IsMailConfigured)
        {
            return;
        }

        IssueEntity issue = message.Issue;
        UserId? assignedToId = issue.AssignedTo?.Id;

        // Unassigned issues and issues the initiator assigned to themselves produce no email.
        if (assignedToId == null || assignedToId.Equals(message.InitiatorContext.UserIdentity.UserId))
        {
            return;
        }

        var user = await _usersQueryService.TryFindUserAsync(assignedToId);

        // A deleted or unknown assignee, or one without a non-blank email, is skipped silently.
        if (user.IsNone())
        {
            return;
        }

        var userAccountEntity = user.Value;

        if (userAccountEntity.Email.IsNone() || string.IsNullOrWhiteSpace(userAccountEntity.Email.Value))
        {
            return;
        }

        // Falls back to the user name when no full name is set.
        string fullName = userAccountEntity.FullName.IsSome() ? userAccountEntity.FullName.Value : userAccountEntity.UserName.AsString();

        // Blank or whitespace descriptions become None, so the template gets no empty description.
        FSharpOption<string> description = string.IsNullOrWhiteSpace(issue.Description)
            ? FSharpOption<string>.None
            : FSharpOption<string>.Some(issue.Description);

        var useSslForServerUrl = _emailSendingResolver.SystemCoreSettings.UseSSL;
        ServerNameSetting serverName = _emailSendingResolver.SystemCoreSettings.ServerNameSetting;

        // Space name and slug are escaped as URI data, so a space named My Space appears as
        // My%20Space in the path; the helper returns an option, so the link may be absent.
        FSharpOption<Uri> url = ServerUrlHelper.BuildServerUrl(useSslForServerUrl, serverName, $"space/{Uri.EscapeDataString(((IHasServerSpace)message).Space.Name)}/explorer/issue/{Uri.EscapeDataString(issue.Slug)}");

        var emailModel = new IssueAssignedEmailModel(fullName, issue.Slug, issue.Title, description, url);

        EmailRecipient[] recipients =
        {
            EmailRecipient.NewEmailRecipient(userAccountEntity.Email.Value)
        };

        // Exactly one recipient, the assignee's address, is given.
        var renderAndSendEmailCommand = new RenderAndEnqueueEmailCommand(EmailTemplate.NewIssueAssigned(emailModel),
            FSharpOption<EmailRecipient[]>.Some(recipients));

        _eventBus.EnqueueEvent(renderAndSendEmailCommand);
    }

    public override Type[] KnownMessageTypes => new[] { typeof(IssueAssignedEvent) };
}
