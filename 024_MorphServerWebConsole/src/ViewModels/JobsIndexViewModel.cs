/*
 * Builds the data for a space's job list. It holds the space's normalized name, three task
 * permissions, an AD flag and the current preferences, all set once in the constructor and
 * serialized together by ToJson.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class JobsIndexViewModel
    {
        public JobsIndexViewModel(IServerSpace space, bool canDeleteTask, bool canExecuteTask, bool canCreateTask, bool isAdUser )
        {
            SpaceName = space.NameNormalized;
            CanDeleteTask = canDeleteTask;
            CanExecuteTask = canExecuteTask;
            CanCreateTask = canCreateTask;
            // The isAdUser argument is stored under the name IsAdSpace.
            IsAdSpace = isAdUser;

            // Reads G11Preferences.Current when the model is built, not when ToJson runs.
            G11Preferences = G11Preferences.Current;
        }

        public bool CanDeleteTask { get; set; }

        public bool CanExecuteTask { get; set; }

        public bool CanCreateTask { get; set; }

        public bool IsAdSpace { get; set; }

        public string SpaceName { get; set; }
        public G11Preferences G11Preferences { get; set; }

        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
