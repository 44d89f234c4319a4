/*
 * Record of pay-per-use execution credits added to a client, with invoice number, comment and UTC
 * time.
 */
using System;

namespace Morph.WebHook.ApiModels.Client
{
    public class ClientCreditDto
    {
        public int PayPerUseExecutionsCreditsAdded { get; set; }

        public string InvoiceNumber { get; set; }

        public string Comment { get; set; }

        public DateTime DateTimeUtc { get; set; }
    }
}
