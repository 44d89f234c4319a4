/*
 * Copies a license pack error's message and pack name into its DTO, and rejects a null model.
 */
using System;

using Morph.Server.Dto.V1.Admin.DynamicLicenses;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
	public static class LicensePackErrorDtoBuilder
	{
		public static LicensePackErrorDto ToDto(LicensePackError model)
		{
			if (model == null) throw new ArgumentNullException(nameof(model));

			return new LicensePackErrorDto { Message = model.Message, PackName = model.PackName };
		}
	}
}
