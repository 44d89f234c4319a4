/*
 * Plain settable data pairing a run-as account's identifier with its Windows account name.
 */
using System;

namespace Renmerix.Server.Dto.V1.Admin.RunAsAccounts
{
    public sealed class RunAsAccountDto
    {
        public Guid RunAsAccountId { get; set; }
        public string WindowsAccount { get; set; }
    }
}
