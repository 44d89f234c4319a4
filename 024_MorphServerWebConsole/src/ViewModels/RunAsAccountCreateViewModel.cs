/*
 * Model for the run-as account create page. It carries only the disclaimer flag the controller
 * sets, plus a ToJson helper.
 */
using Morph.Server.BusinessLogic.Model;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class RunAsAccountCreateViewModel
    {
        /// <summary>
        /// Stays false unless the caller sets it.
        /// </summary>
        public bool ShowSecurityDisclaimer { get; set; }

        public RunAsAccountCreateViewModel()
        {
     
        }

        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
