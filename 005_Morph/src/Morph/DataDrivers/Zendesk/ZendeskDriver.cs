using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Zendesk
{
    /// <summary>
    /// Integrator driver for Zendesk.
    /// This driver provides data access operations for:
    /// 1. Requesting list of Zendesk tickets
    /// 2. Requesting list of Zendesk users
    /// 3. Creating new Zendesk ticket
    /// 4. Updating a Zendesk ticket
    /// 5. Deleting a Zendesk ticket
    /// </summary>
    public class ZendeskDriver : IDisposable
    {
        private readonly ZendeskDataConnector connector;
        private HttpClient client;
        private readonly IntegratorRequestService service;
        private readonly QueryExecutor ticketPipe;
        private readonly QueryExecutor userPipe;
        private readonly FieldReader ticketReader;
        private readonly FieldReader userReader;

        /// <summary>
        /// Builds an instance of ZendeskDriver for the specified source connector.
        /// </summary>
        /// <param name="connector">Zendesk source connector.</param>
        public ZendeskDriver(ZendeskDataConnector connector)
        {
            this.connector = connector ?? throw new ArgumentNullException(nameof(connector));
            this.client = new HttpClient();
            // The retry strategy values and the throttle apply to every request made through this
            // service, including create, update and delete.
            this.service = IntegratorRequestService.ForClient(client)
                .ConfigureAuth(Auth)
                .WithThrottle(this.connector.Throttle.Value)
                .UsingFallbackRetryStrategy(2000, 1000, 3)
                .WithErrorService(new ZendeskErrorService());

            // Tickets
            this.ticketPipe = QueryExecutor.Create(service)
                .Up(ctx => GetUrl(ctx))
                .While(HasMore, SetNext);
            this.ticketReader = FieldReader.Create(ticketPipe).To(Keys.Tickets, ZendeskDescriptions.TicketFields);

            // Users
            this.userPipe = QueryExecutor.Create(service)
                .Up(ctx => GetUsersUrl(ctx))
                .While(HasMore, SetNext);
            this.userReader = FieldReader.Create(userPipe).To(Keys.Users, ZendeskDescriptions.UserFields);
        }

        string BaseUrl() => "https://" + this.connector.Subdomain + ".zendesk.com" + ZendeskDescriptions.UrlPath;

        string RelativeUrl() => ZendeskDescriptions.ZendeskPath;

        /// <summary>
        /// Paging continues only while the response reports more data; a response without this key
        /// yields false and stops the loop.
        /// </summary>
        bool HasMore(IntegratorContext _, JToken c) => c.Value<bool>(Keys.HasMore);

        /// <summary>
        /// The cursor from each response is stored in the context so the next URL built by GetQuery
        /// asks for the following page. The tickets and users pipes share this, but each read
        /// starts with a fresh QueryArgs, so the first request carries no page parameter.
        /// </summary>
        void SetNext(IntegratorContext ctx, JToken c) => ctx.QueryArgs[QueryArg.Next] = c.Value<string>(Keys.Next);

        /// <summary>
        /// Gets URL for requesting tickets.
        /// </summary>
        /// <param name="ctx">Integrator context.</param>
        /// <returns>URL.</returns>
        private string GetUrl(IntegratorContext ctx)
        {
            StringBuilder sb = new StringBuilder(ZendeskDescriptions.TicketsPath);
            return GetQuery(ctx, sb);
        }

        /// <summary>
        /// Gets URL for requesting users.
        /// </summary>
        /// <param name="ctx">Integrator context.</param>
        /// <returns>URL.</returns>
        private string GetUsersUrl(IntegratorContext ctx)
        {
            StringBuilder sb = new StringBuilder(ZendeskDescriptions.UsersPath);
            return GetQuery(ctx, sb);
        }

        /// <summary>
        /// Builds the actual URL used for fetching data from Zendesk.
        /// </summary>
        /// <param name="ctx">Integrator context.</param>
        /// <param name="sb">The Stringbuilder</param>
        /// <returns>Generated URL.</returns>
        private string GetQuery(IntegratorContext ctx, StringBuilder sb)
        {
            List<(string, string)> args = new List<(string, string)>();

            // On the first page there is no cursor yet, so the page parameter is left out; an
            // empty or whitespace value is treated the same way.
            string next = ctx.QueryArgs[QueryArg.Next];

            if (!string.IsNullOrWhiteSpace(next))
            {
                args.Add((ZendeskDescriptions.PageParam, next));
            }

            // Every page asks for 50 records, so a listing of N records takes roughly N / 50
            // requests, rounded up. For example, 120 tickets need 3 requests.
            args.Add((ZendeskDescriptions.PageSizeParam, 50.ToString()));

            QueryArgs.BuildQueryString(sb, args.ToArray());
            // The result has the form base/relative/path?query, where the query string is appended
            // to the path builder by BuildQueryString.
            return $"{BaseUrl()}/{RelativeUrl()}/{sb}";
        }

        /// <summary>
        /// List tickets.
        /// </summary>
        /// <param name="parameters">The Parameters.</param>
        /// <param name="cancellationToken">The CancellationToken.</param>
        /// <returns>Fields.</returns>
        public async Task<Field[]> ListTicketsAsync(ParameterCollection parameters, CancellationToken cancellationToken)
        {
            // The parameters are not used; every call reads all pages from the start.
            return await this.ticketReader.GetFieldsAsync(new QueryArgs(), FilterArgs.None, cancellationToken);
        }

        /// <summary>
        /// List users.
        /// </summary>
        /// <param name="parameters">The Parameters.</param>
        /// <param name="cancellationToken">The CancellationToken.</param>
        /// <returns>Fields.</returns>
        public async Task<Field[]> ListUsersAsync(ParameterCollection parameters, CancellationToken cancellationToken)
        {
            return await this.userReader.GetFieldsAsync(new QueryArgs(), FilterArgs.None, cancellationToken);
        }

        /// <summary>
        /// Configures authentication for the Zendesk API.
        /// </summary>
        /// <param name="a">Authentication builder.</param>
        private void Auth(IAuthBuilder a)
        {
            // The user name is the email followed by "/token", which selects API-token
            // authentication; the token itself is sent as the password. Both values are read on
            // each request, so connector changes take effect without rebuilding the driver.
            a.UseBasicProvider(() => this.connector.Email + "/token", () => this.connector.ApiKey);
        }

        /// <summary>
        /// Creates a new ticket in Zendesk.
        /// </summary>
        /// <param name="command">Command with settings.</param>
        /// <param name="parameters">Parameters to interpolate.</param>
        /// <param name="input">Input dataset.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Driver instruction result.</returns>
        public async Task<CommandResult> CreateTicketAsync(Morph.CSContracts.Commands.ZendeskCommandCreateTicket command, ParameterCollection parameters, Morph.CSContracts.MetaDataset input, CancellationToken cancellationToken)
        {
            string comment = parameters.InsertInText(command.Comment, true);
            // All values are resolved up front even when their Use flag is off, so a bad
            // expression can fail the command although that field would not be sent.
            string subject = command.Subject.GetTextValue(parameters, input, false);
            DateTime? dueDate = command.DueDate.GetDateValue(parameters, input);
            Morph.CSContracts.ZendeskTicketType ticketType = command.TicketType;
            string agent = command.Agent.GetTextValue(parameters, input, false);
            bool useSubject = command.UseSubject;
            bool useDueDate = command.UseDueDate;
            bool useTicketType = command.UseTicketType;
            bool useAgent = command.UseAgent;

            // The comment body is always sent on create. Subject, due date, type and requester are
            // added only when their Use flag is set, so unset fields keep the service defaults.
            var newTicket = new JObject
            {
                [Keys.Ticket] = new JObject
                {
                    [Keys.Comment] = new JObject
                    {
                        [Keys.Body] = comment
                    }
                }
            };

            if (useSubject)
            {
                newTicket[Keys.Ticket][Keys.Subject] = subject;
            }

            if (useDueDate)
            {
                // dueDate.Value throws if the date expression resolved to null, so UseDueDate
                // requires a date to be set.
                newTicket[Keys.Ticket][Keys.DueDate] = DateTimeUtil.ToISO8601Date(dueDate.Value);
            }

            if (useTicketType)
            {
                newTicket[Keys.Ticket][Keys.Type] = ticketType.ToString().ToLower(); // Types must be lower case.
            }

            if (useAgent)
            {
                newTicket[Keys.Ticket][Keys.Requester] = agent;
            }

            await this.service.PostRequest($"{BaseUrl()}/{RelativeUrl()}/{ZendeskDescriptions.TicketsPath}")
                .WithBody(newTicket).ExecuteGetJToken(cancellationToken);

            // The input dataset is passed through unchanged and the response body is not used.
            return new CommandResult(input?.Dataset, null);
        }

        /// <summary>
        /// Updates a ticket in Zendesk.
        /// </summary>
        /// <param name="command">Command with settings.</param>
        /// <param name="parameters">Parameters to interpolate.</param>
        /// <param name="input">Input dataset.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Driver instruction result.</returns>
        public async Task<CommandResult> UpdateTicketAsync(Morph.CSContracts.Commands.ZendeskCommandUpdateTicket command, ParameterCollection parameters, Morph.CSContracts.MetaDataset input, CancellationToken cancellationToken)
        {
            string ticketId = command.TicketId.GetTextValue(parameters, input, false);
            string comment = parameters.InsertInText(command.Comment, true);
            Morph.CSContracts.ZendeskTicketStatus ticketStatus = command.TicketStatus;
            Morph.CSContracts.ZendeskTicketPriority ticketPriority = command.TicketPriority;
            DateTime? dueDate = command.DueDate.GetDateValue(parameters, input);
            string agent = command.Agent.GetTextValue(parameters, input, false);
            bool useComment = command.UseComment;
            bool useTicketStatus = command.UseTicketStatus;
            bool useTicketPriority = command.UseTicketPriority;
            bool useDueDate = command.UseDueDate;
            bool useAgent = command.UseAgent;

            // The update starts with an empty ticket object, so with every flag off the PUT sends
            // no changes.
            var updateTicket = new JObject
            {
                [Keys.Ticket] = new JObject()
            };

            if (useComment)
            {
                updateTicket[Keys.Ticket][Keys.Comment] = new JObject()
                {
                    [Keys.Body] = comment
                };
            }

            if (useTicketStatus)
            {
                updateTicket[Keys.Ticket][Keys.Status] = ticketStatus.ToString().ToLower(); // Status must be lower case.
            }

            if (useTicketPriority)
            {
                updateTicket[Keys.Ticket][Keys.Priority] = ticketPriority.ToString().ToLower(); // Priority must be lower case.
            }
            if (useDueDate)
            {
                // The update writes the due date with an explicit "yyyy-MM-dd" format while create
                // uses DateTimeUtil.ToISO8601Date; keep the two paths separate when changing
                // either. For example, the 5th of March 2024 becomes "2024-03-05".
                updateTicket[Keys.Ticket][Keys.DueDate] = dueDate.Value.ToString("yyyy-MM-dd"); // Date is year-month-day, not ISO-8601
            }
            if (useAgent)
            {
                updateTicket[Keys.Ticket][Keys.Requester] = agent;
            }

            // The ticket id is inserted into the path as resolved, without escaping, so it must be
            // a plain id. An empty id would target the collection path instead of a single ticket.
            await this.service.PutRequest($"{BaseUrl()}/{RelativeUrl()}/{ZendeskDescriptions.TicketsPath}/{ticketId}")
                .WithBody(updateTicket).ExecuteGetJToken(cancellationToken);

            return new CommandResult(input?.Dataset, null);
        }

        /// <summary>
        /// Deletes a ticket from Zendesk.
        /// </summary>
        /// <param name="command">Command with settings.</param>
        /// <param name="parameters">Parameters to interpolate.</param>
        /// <param name="input">Input dataset.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Driver instruction result.</returns>
        public async Task<CommandResult> DeleteTicketAsync(Morph.CSContracts.Commands.ZendeskCommandDeleteTicket command, ParameterCollection parameters, Morph.CSContracts.MetaDataset input, CancellationToken cancellationToken)
        {
            string ticketId = command.TicketId.GetTextValue(parameters, input, false);
            Morph.CSContracts.ZendeskIssueNotExistOption notExistOption = command.IssueNotExistOption;
            try
            {
                await this.service.DeleteRequest($"{BaseUrl()}/{RelativeUrl()}/{ZendeskDescriptions.TicketsPath}/{ticketId}")
                    .NoBody()
                    .ExecuteGetJToken(cancellationToken);
            }
            catch (ApiException apiex)
            {
                // Only a 404 gets the missing-ticket handling; every other API failure is rethrown
                // unchanged, whatever the option says.
                if (apiex.Code != 404)
                {
                    throw;
                }
                else
                {
                    // With the Warn option the failure is reported as a message in the result
                    // rather than thrown, so the run can continue with the input dataset. Any
                    // option other than Warn or Fail falls through and the delete is treated
                    // as a success, so a missing ticket is silently ignored.
                    if (notExistOption == Morph.CSContracts.ZendeskIssueNotExistOption.Warn)
                    {
                        return new CommandResult(input?.Dataset, new string[] { apiex.Message });
                    }
                    else if (notExistOption == Morph.CSContracts.ZendeskIssueNotExistOption.Fail)
                    {
                        throw;
                    }
                }
            }

            return new CommandResult(input?.Dataset, null);
        }

        /// <summary>
        /// Checks the connection.
        /// </summary>
        /// <param name="token">Cancellation token.</param>
        public async Task TestConnectionAsync(CancellationToken token)
        {
            // Fetching ticket 1 checks the URL and credentials. Whether a missing ticket 1 counts
            // as a failure depends on how the error service treats a 404.
            await this.service.GetRequest($"{BaseUrl()}/{RelativeUrl()}/{ZendeskDescriptions.TicketsPath}/1").ExecuteGetJToken(token);
        }

        /// <summary>
        /// Disposes resources.
        /// </summary>
        public void Dispose()
        {
            // After disposal the client is null, but the request service still holds the old
            // client, so the driver must not be used again.
            this.client?.Dispose();
            this.client = null;
        }
    }
}
