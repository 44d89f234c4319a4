using System;

namespace Morph.Server.FSLogic.Models.EmailModels
{
    public sealed partial class LicenseExpiringEmailModel
    {
        public LicenseExpiringEmailModel(DateTime expiresOn, TimeSpan notificationTime)
        {
            this.expiresOn = expiresOn;
            this.notificationTime = notificationTime;
        }
    }
}
