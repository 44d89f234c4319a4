/*
 * Model for one run-as account's mapped drives page. It holds the account id and the disclaimer
 * flag set by MappedDrivesController, and is serialized through ToJson.
 */
using System;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class RunAsAccountMappedDrivesViewModel
    {
        public Guid RunAsAccountId { get; set; }
        public bool ShowSecurityDisclaimer { get; set; }

        public RunAsAccountMappedDrivesViewModel()
        {
    
        }

        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
