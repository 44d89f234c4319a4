/*
 * Gathers the data a job edit view needs and turns it into JSON. The constructor fixes the edit
 * mode, the space name, the project-file permission and the current preferences. The job id,
 * trigger token and projects root are left for the caller to set afterwards.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Helper;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.WebConsole.ViewModels
{
    public class JobEditViewModel
    {
        /// <summary>
        /// space must be non-null, because its NameNormalized is read straight away.
        /// </summary>
        public JobEditViewModel(EditMode editMode, IServerSpace space, bool canChangeProjectFile)
        {
            G11Preferences = G11Preferences.Current;

            EditMode = editMode;
            SpaceName = space.NameNormalized;
            CanChangeProjectFile = canChangeProjectFile;
        }

        public string JobId { get; set; } = string.Empty;

        public string JobTriggerToken { get; set; }

        public EditMode EditMode { get; set; }

        public string MorphProjectsRoot { get; set; }

        public bool CanChangeProjectFile { get; set; }
        public string SpaceName { get; set; }
        public G11Preferences G11Preferences { get; set; }

        /// <summary>
        /// Serializes the whole object, preferences included, through the same JsonHelper call the
        /// other view models use.
        /// </summary>
        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
