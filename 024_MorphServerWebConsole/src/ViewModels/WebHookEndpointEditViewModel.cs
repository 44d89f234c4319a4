using Morph.Server.BusinessLogic.Model;
using Morph.Server.WebConsole.Helper;


namespace Morph.Server.WebConsole.ViewModels
{
    /// <summary>
    /// Model to bind server side arguments to Vue component.
    /// </summary>
    public class WebHookEndpointEditViewModel
    {
        /// <summary>
        /// Defaults to Edit, so a model built without setting EditMode opens in edit mode.
        /// </summary>
        public EditMode EditMode { get; set; } = EditMode.Edit;
        

        /// <summary>
        /// Sent to the browser as is; null here serialises as a JSON null.
        /// </summary>
        public string WebHookEndpointId { get; set; }
        

        public string ToJson() => JsonHelper.SerizalizeWithStringEscape(this);
    }
}
