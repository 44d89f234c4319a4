/*
 * Receives license file details on each license change, and is disposable, so its owner disposes
 * it.
 */
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.BusinessLogic.Services.Notifications;

public interface ILicenseNotificationService : IDisposable
{
    void OnLicenseChange(LicenseFileDetails licenseFileDetails);
}
