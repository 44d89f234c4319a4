using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

/// <summary>
/// Server's answer to an evaluation: what to do next and, for a redirect, the URL.
/// </summary>
[DataContract]
public sealed class CatalogEvaluatedItemDto
{
    /// <summary>
    /// Id of item
    /// </summary>
    [DataMember(Name = "id")]
    public Guid Id { get; set; }

    /// <summary>
    /// Action to perform
    /// </summary>
    [DataMember(Name = "action")]
    public string Action { get; set; }

    /// <summary>
    /// Url to be redirected to
    /// </summary>
    [DataMember(Name = "evaluatedUrl")]
    public string EvaluatedUrl { get; set; }

    /// <summary>
    /// The wire value is "RedirectToUrl" even though the member is named GoToUrl.
    /// </summary>
    public static class PossibleActions
    {
        public const string GoToUrl = "RedirectToUrl";
    }
}
