/*
 * Model for the space edit page, holding an Active Directory flag, the edit mode and the space
 * name, serialized through ToJson.
 */
using Morph.Server.BusinessLogic.Model;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class SpaceEditViewModel
    {
        public bool IsActiveDirectoryAllowed { get; set; }
        public EditMode EditMode { get; set; } = EditMode.Create;
        /// <summary>
        /// The name starts as an empty string rather than null, and EditMode starts as Create,
        /// until the caller sets them.
        /// </summary>
        public string SpaceName { get; set; } = string.Empty;
        public SpaceEditViewModel()
        {
        }
        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
