/*
 * Converts capacity metrics for a consumer space license pack item into a DTO. It copies the
 * expiration date, pack name, unlimited flag and four capacity counters, and Map translates the
 * server type into the DTO edition enum.
 */
using Morph.Engine.Licensing.Types;
using Morph.Server.Dto.V1.Admin.ConsumerSpaceLicenses;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class ConsumerSpaceLicensePackItemMetricsDto
{
  public static ConsumerSpacePackItemDto ToDto(ConsumerSpacesLicensePackItemMetrics model)
  {
    if (model == null)
    {
      throw new ArgumentNullException(nameof (model));
    }
    // Counters is a nested object initializer. It sets properties on the Counters object the DTO
    // already holds instead of creating a new one, so a new DTO must construct that object itself.
    return new ConsumerSpacePackItemDto()
    {
      ExpirationDate = model.ExpirationDate,
      Edition = ConsumerSpaceLicensePackItemMetricsDto.Map(model.ServerType),
      PackName = model.PackName,
      Counters = {
        TotalCapacity = model.TotalCapacity,
        Oversubscribed = model.Oversubscribed,
        Assigned = model.Assigned,
        Available = model.Available
      },
      IsUnlimited = model.IsUnlimited
    };
  }

  /// <summary>
  /// Only Professional, Essential and Enterprise are mapped. Any other server type value throws
  /// NotSupportedException, which also makes ToDto fail for that item.
  /// </summary>
  private static ConsumerSpaceEditionTypeDto Map(AdvancedSpacesServerType modelServerType)
  {
    switch (modelServerType)
    {
      case AdvancedSpacesServerType.Professional:
        return ConsumerSpaceEditionTypeDto.Professional;
      case AdvancedSpacesServerType.Essential:
        return ConsumerSpaceEditionTypeDto.Essential;
      case AdvancedSpacesServerType.Enterprise:
        return ConsumerSpaceEditionTypeDto.Enterprise;
      default:
        throw new NotSupportedException("Not supported type of AdvancedSpacesServerType");
    }
  }
}
