namespace Morph.DataDrivers.BridaRen.Dto;


/// <summary>
/// Describes validation errors.
/// </summary>
public class ValidationSummaryInnerErrorDto : InnerErrorDto
{
    /// <summary>
    /// Contains validation errors in the following
    /// format:
    ///[{"FieldName":"Email","ErrorMessage":"Email is required"}]
    /// </summary>
    public string ValidationSummary { get; set; }
}
