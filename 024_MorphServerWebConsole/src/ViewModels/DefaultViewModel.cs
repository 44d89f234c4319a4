/*
 * Common base for page models. Each instance takes G11Preferences.Current when it is constructed.
 * ToJson hands the whole object to JsonHelper for serialization.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class DefaultViewModel
    {
        public G11Preferences G11Preferences { get; }
        public DefaultViewModel()
        {
            this.G11Preferences = G11Preferences.Current;
        }


        public virtual string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }

    }
}
