/*
 * Model for the run-as account edit page: account id, disclaimer flag and edit mode, serialized
 * for the page through ToJson.
 */
using System;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class RunAsAccountEditViewModel
    {
        public Guid RunAsAccountId { get; set; }
        public bool ShowSecurityDisclaimer { get; set; }
        /// <summary>
        /// Stays Create unless the caller sets it. RunAsAccountsController.Edit sets it to Edit.
        /// </summary>
        public EditMode EditMode { get; set; } = EditMode.Create;

        public RunAsAccountEditViewModel()
        {
         
        }

        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
