namespace Morph.CSContracts.Errors;

/// <summary>
/// Messages the steps' validation reports (ParseJsonAction, ParseXmlAction).
/// </summary>
public static class ErrorDescriptions
{
    public const string At_least_one_property_is_required_when_parse_all_properties_option_is_false =
        "At least one property is required when the option to parse all properties is off.";

    public const string At_least_one_path_is_required_when_parse_all_paths_option_is_false =
        "At least one path is required when the option to parse all paths is off.";
}
