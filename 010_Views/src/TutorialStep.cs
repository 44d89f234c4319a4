/// <summary>
/// The quick tutorial steps that QuickTutorialManager shows in its tip window; the value indexes its list of step
/// texts (GetStep). Only the steps that TryShowTip names are listed, in the order of ActionItem.
/// </summary>
internal enum TutorialStep
{
    Introduction,
    Export,
    Workflow,
    Charts,
    Annotations,
    Parameters
}
