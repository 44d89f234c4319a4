/*
 * Request body that names a catalog entity to start, optionally with a command on it, parameters,
 * query XML and an input dataset ticket; every member except CatalogEntityId is nullable and can
 * be left unset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class CatalogEntityStartRequestDto
{
    [DataMember(Name = "catalogEntityId")]
    public Guid CatalogEntityId { get; set; }

    [DataMember(Name = "catalogCommandId")]
    public Guid? CatalogCommandId { get; set; }

    [DataMember(Name = "uploadContextId")]
    public string? UploadContextId { get; set; }

    [DataMember(Name = "catalogParameters")]
    public List<TaskSerializedParameterDto>? CatalogParameters { get; set; }

    [DataMember(Name = "queryXml")]
    public string? QueryXml { get; set; }

    [DataMember(Name = "computationToReplace")]
    public string? ComputationToReplace { get; set; }

    /// <summary>
    /// Unlike the other optional members, a new instance carries an empty string here instead of
    /// null.
    /// </summary>
    [DataMember(Name = "causalityId")]
    public string? CausalityId { get; set; } = string.Empty;

    [DataMember(Name = "inputDatasetTicket")]
    public string? InputDatasetTicket { get; set; }
}
