/*
 * Flattens a license prevalidation result into its response DTO.
 */
using System;

using Morph.FSContracts;
using Morph.Server.Dto.V1.Admin.DynamicLicenses;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
	public static class LicensePrevalidationResultDtoBuilder
	{
		public static PrevalidateLicenseFileResponseDto ToDto(LicensePrevalidationResult model, bool fileToBeOverriden)
		{
			if (model == null) throw new ArgumentNullException(nameof(model));

			// Either takes the text from whichever case holds, so the IsOk flags alone record
			// validity; a missing file path becomes null.
			return new PrevalidateLicenseFileResponseDto
			{
				FilePath = model.FilePath.Match(x => x, () => null),
				IsLicenseValid = model.StatusText.IsOk,
				IsPacksValid = model.PacksStatus.IsOk,
				LicenseStatus = model.StatusText.Either(x => x, x => x),
				PacksStatus = model.PacksStatus.Either(x => x, x => x),
				FileToBeOverriden = fileToBeOverriden
			};
		}
	}
}
