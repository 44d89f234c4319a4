/*
 * Base view model that adds a read-only string Id, set once in the constructor, to the preferences
 * DefaultViewModel captures.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class DefaultModelWithId : DefaultViewModel
    {
        public string Id { get; }

        public DefaultModelWithId(string id)
        {
            this.Id = id;
        }
    }
}
