namespace Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model.RunSessionResult;

/// <summary>
/// The ticket under which the server's result store keeps a published run session result.
/// </summary>
public class ResultTicket
{
    public ResultTicket(string ticketContent)
    {
        TicketContent = ticketContent;
    }

    public string TicketContent { get; }
}
