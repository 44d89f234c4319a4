/*
 * Checks that a successful computation started by a webhook gateway endpoint used that endpoint
 * properly. It uses the message statistics the stats service keeps per run session: the task must
 * have pulled messages from the configured endpoint and, if any arrived, confirmed and ACKed them
 * on that same endpoint. InitializeInstanceAsync must run first because Validate reads the stored
 * endpoint id. Each failed check returns a failure through Fail. Failed results, and computations
 * with no run session, pass through unchanged.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators
{
    public class GatewayEndpointUsageValidator : ResultValidatorBase, IResultValidator
    {
        private readonly IWebHookGatewayMessagesStatsService _webHookGatewayMessagesStatsService;
        /// <summary>
        /// Both ids are per-instance state: they stay null until InitializeInstanceAsync sets them.
        /// </summary>
        private string _tenantId;
        private string _endpointId;

        public GatewayEndpointUsageValidator(IWebHookGatewayMessagesStatsService webHookGatewayMessagesStatsService)
        {
            _webHookGatewayMessagesStatsService = webHookGatewayMessagesStatsService;
        }

        public Task InitializeInstanceAsync(string tenantId, string endpointId)
        {
            _tenantId = tenantId ?? throw new ArgumentNullException(nameof(tenantId));
            _endpointId = endpointId ?? throw new ArgumentNullException(nameof(endpointId));
            return Task.CompletedTask;
        }
        
        
        public Task<ComputationResult> Validate(Computation computation, ComputationResult computationResult)
        {
            if (computation == null)
                throw new ArgumentNullException(nameof(computation));

            if (computationResult is ComputationResult.Success _)
            {
                // Guards against Validate running on an instance that InitializeInstanceAsync
                // never set up.
                if (_tenantId == null && _endpointId == null)
                    throw new Exception("TenantId OR EndpointId is null. ConfigureAsync required.");

                if (computation.RunSessionId.IsSome())
                {
                    var stats = _webHookGatewayMessagesStatsService.GetStats(computation.RunSessionId.Value);

                    // Having no stats at all and having stats with no pull record both count as
                    // "no messages pulled".
                    if (stats.IsNone() || stats.IsSome() && stats.Value.Messages.IsNone())
                        return Fail("Assigned task didn't pull out any messages");

                    if (stats.Value.Messages.IsSome())
                    {
                        // A pull record with zero requested messages fails the same way as having
                        // no pull record.
                        if (stats.Value.Messages.Value.RequestedMessagesCount == 0)
                            return Fail("Assigned task didn't pull out any messages");

                        // Endpoint ids are trimmed and compared case-insensitively, so " Orders "
                        // matches "orders"; a null id in the stats becomes "" and fails against
                        // any non-empty configured id.
                        if (!String.Equals((stats.Value.Messages.Value.EndpointId ?? "").Trim(), _endpointId.Trim(), StringComparison.OrdinalIgnoreCase))
                            return Fail("The assigned task retrieved messages from an endpoint other than the specified one.");
                    }

                    // Confirmation checks apply only when messages were received; a pull that
                    // requested messages but got none passes with no confirmation.
                    if (stats.Value.Messages.IsSome() && stats.Value.Messages.Value.ReceivedMessagesCount > 0)
                    {
                        if (stats.Value.Confirmation.IsSome())
                        {
                            // The checks run in order: something confirmed, the same endpoint,
                            // then at least one ACK. The first one to fail gives the error
                            // message.
                            if (stats.Value.Confirmation.Value.TotalMessagesCount == 0)
                                return Fail("Assigned task didn't confirm any messages");

                            if (!String.Equals((stats.Value.Confirmation.Value.EndpointId ?? "").Trim(), _endpointId.Trim(), StringComparison.OrdinalIgnoreCase))
                                return Fail("The assigned task confirms messages to endpoint other than the specified one.");

                            if (stats.Value.Confirmation.Value.ACKMessagesCount == 0)
                                return Fail("The assigned task didn't ACK any message");
                        }
                        else
                        {
                            return Fail("Assigned task didn't call a confirmation");
                        }
                    }                   
                }
            }

            return Task.FromResult(computationResult);
        }
    }
}
