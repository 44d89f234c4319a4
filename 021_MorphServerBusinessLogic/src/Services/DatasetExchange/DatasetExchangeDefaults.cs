/*
 * Defines a shared one-hour TicketTtl value for dataset exchange.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange
{
    public static class DatasetExchangeDefaults
    {
        public static readonly TimeSpan TicketTtl = TimeSpan.FromHours(1);
    }
}
