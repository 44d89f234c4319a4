using System;
using System.Collections.Generic;
using MimeKit;

namespace Morph.Engine.Email.Smtp
{
    /// <summary>
    /// Address parsing for the SMTP sender: one mailbox (the sender) and the comma- or
    /// semicolon-separated recipient lists of a message.
    /// </summary>
    internal static class Addresses
    {
        /// <summary>
        /// Parses one mailbox; any failure is reported as a plain exception carrying
        /// <paramref name="errorMessage"/> (which names the setting the address came from).
        /// </summary>
        internal static MailboxAddress Parse(string address, string errorMessage)
        {
            if (errorMessage == null)
                throw new ArgumentNullException(nameof(errorMessage));
            try
            {
                return MailboxAddress.Parse(address.Trim());
            }
            catch (Exception)
            {
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Parses a recipient list. An empty or whitespace-only list gives no addresses; a list
        /// that does not parse throws a FormatException naming it.
        /// </summary>
        internal static IEnumerable<InternetAddress> Parse(string addresses)
        {
            if (addresses.Trim().Length == 0)
                return new InternetAddressList();
            if (InternetAddressList.TryParse(addresses, out var result))
                return result;
            throw new FormatException(addresses);
        }
    }
}
