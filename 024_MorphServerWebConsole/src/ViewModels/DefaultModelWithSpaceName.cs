/*
 * Base view model that carries a space name and the selected space, both fixed at construction,
 * alongside DefaultViewModel's preferences.
 */
namespace Morph.Server.WebConsole.ViewModels
{
    public class DefaultModelWithSpaceName :DefaultViewModel
    {
        public string SpaceName { get; }
        public string SelectedSpace { get; }
        public DefaultModelWithSpaceName(string spaceName, string selectedSpace)
        {
            this.SpaceName = spaceName;
            this.SelectedSpace = selectedSpace;
        }
    }
}
