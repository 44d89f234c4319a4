/*
 * Builds license pack DTOs from either a pack summary or a per-pack metrics item. Both paths copy
 * the four counters and translate the dynamic license type through one shared mapper, which throws
 * for any type it does not handle.
 */
using System;

using Morph.Server.Dto.V1.Admin.DynamicLicenses;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
	public static class LicensePackItemDtoBuilder
	{
		public static LicensePackSummaryDto ToDto(LicensePackSummary model)
		{
			if (model == null) throw new ArgumentNullException(nameof(model));

			// The Counters initializer has no new, so it sets properties on the instance the DTO
			// already holds; a null Counters there would throw.
			return new LicensePackSummaryDto
			{
				UserLicenseType = Map(model.LicenseType),
				Counters = { TotalCapacity = model.Counters.TotalCapacity, Oversubscribed = model.Counters.Oversubscribed, Assigned = model.Counters.Assigned, Available = model.Counters.Available }
			};
		}

		public static UserLicensePackItemDto ToDto(DynamicUserLicensePackItemMetrics model)
		{
			if (model == null) throw new ArgumentNullException(nameof(model));

			return new UserLicensePackItemDto
			{
				ExpirationDate = model.ExpirationDate,
				UserLicenseType = Map(model.LicenseType),
				PackName = model.PackName,
				Counters = { TotalCapacity = model.TotalCapacity, Oversubscribed = model.Oversubscribed, Assigned = model.Assigned, Available = model.Available }
			};
		}

		private static UserLicenseTypeDto Map(Engine.Licensing.Types.DynamicLicenseType licenseType)
		{
			switch (licenseType)
			{
				// Importer is shown as Writer; any type other than Importer or Reader throws
				// NotSupportedException.
				case Engine.Licensing.Types.DynamicLicenseType.Importer: return UserLicenseTypeDto.Writer;
				case Engine.Licensing.Types.DynamicLicenseType.Reader: return UserLicenseTypeDto.Reader;
				default: throw new NotSupportedException("License type not supported");
			}
		}
	}
}
