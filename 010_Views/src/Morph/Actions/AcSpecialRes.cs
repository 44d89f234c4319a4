namespace Morph.Actions;

/// <summary>
/// Texts of the step editors that have no resource set of their own (the resource set holds no entry for them;
/// each text is its name, the key the localizer looks it up by and gives back where it knows no text). The property names are those of the step's own properties, under which a
/// property change is recorded and undone.
/// </summary>
internal static class AcSpecialRes
{
	/// <summary>The note a step without settings shows in its editor (ParameterlessActionControl).</summary>
	public static string PostEvaluationBlurb => nameof(PostEvaluationBlurb);

	/// <summary>Added to an editor's prevalidation text when the step's first input has not been calculated.</summary>
	public static string FirstInputNotCalculated => nameof(FirstInputNotCalculated);

	public static string ParseFormSubmission_PropColumnName => nameof(CSContracts.Actions.ParseFormSubmissionAction.ColumnName);

	public static string ParseFormSubmission_PropKeepOtherColumns => nameof(CSContracts.Actions.ParseFormSubmissionAction.KeepOtherColumns);
}
