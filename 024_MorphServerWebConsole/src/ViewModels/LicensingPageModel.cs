/*
 * Licensing page model with a settable server signature. Its preferences come from
 * G11Preferences.Current at construction and can be replaced afterwards. ToJson serializes both
 * through JsonHelper.
 */
using Morph.Server.WebConsole.Helper;
namespace Morph.Server.WebConsole.ViewModels
{
    public sealed class LicensingPageModel
    {
        public string ServerSignature { get; set; }
       public G11Preferences G11Preferences { get; set; }
        public LicensingPageModel()
        {
            this.G11Preferences = G11Preferences.Current;
        }
        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
