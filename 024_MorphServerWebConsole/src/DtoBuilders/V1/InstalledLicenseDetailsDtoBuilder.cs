/*
 * Maps installed license details into a DTO. Validity follows whether StatusText is the ok case,
 * the status text is taken from whichever branch holds it, and a missing key file path becomes
 * null.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Admin.DynamicLicenses;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class InstalledLicenseDetailsDtoBuilder
    {
        public static InstalledLicenseDetailsDto ToDto(InstalledLicenseDetails model)
        {
            return new InstalledLicenseDetailsDto
            {
                IsLicenseValid = model.StatusText.IsOk,
                LicenseStatusText = model.StatusText
                    .Either(
                        x => x,
                        x => x),
                LicenseKeyFile = model.FilePath.Match(
                    x=>x,
                    () => null),
                Refreshable = model.CanRefreshLicenseFile,
            };
        }
    }
}
