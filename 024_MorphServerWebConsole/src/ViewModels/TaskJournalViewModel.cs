/*
 * Extends DefaultViewModel with a task id, space name and parameter count; both strings default to
 * empty.
 */
namespace Morph.Server.WebConsole.ViewModels
{
    public class TaskJournalViewModel : DefaultViewModel
    {
        public string TaskId { get; set; } = string.Empty;
        public string SpaceName { get; set; } = string.Empty;
        public int ParametersCount { get; set; }
    }
}
