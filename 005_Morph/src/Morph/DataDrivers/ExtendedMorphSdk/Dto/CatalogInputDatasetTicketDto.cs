/*
 * Holds a ticket string and an optional size estimate, which is null when no estimate is given.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class CatalogInputDatasetTicketDto
{
    [DataMember(Name = "ticket")]
    public string Ticket { get; set; }

    [DataMember(Name = "estimatedSize")]
    public long? EstimatedSize { get; set; }
}
