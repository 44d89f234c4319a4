namespace Morph.Conditions;

/// <summary>
/// The status texts of the condition value lists while their values load, with or without the condition's pre-filter
/// applied (the texts of a dialog the tree does not hold; each is read off its name).
/// </summary>
internal static class ConditionPreFilterDialog
{
    public const string PrefilterProgressText = "Loading the pre-filtered values...";
    public const string NoPrefilterProgressText = "Loading the values...";
}
