using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Mail;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// The changes callers make through the manager; each one is saved before it returns.
    /// </summary>
    public partial interface ISettingsManager
    {
        event SettingsManager.SettingUpdatedEventHandler OnSettingChanged;

        void Update(SaveUserHomePageSettingsRequest request);

        void Update(SaveLicenseFilePathRequest request);

        EmailSendingSettings Update(SaveMailSettingsRequest saveMailSettingsRequest);

        void Update(InitiatorContext initiatorContext, SaveServerSettingsRequest updateSettingsRequest);
    }
}
