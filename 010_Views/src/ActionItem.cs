/// <summary>
/// The places of the quick tutorial that show a tip (QuickTutorialManager.TryShowTip); the tips already shown are
/// kept in the configuration, so that each shows once.
/// </summary>
internal enum ActionItem
{
    Introduction,
    AddData,
    AddAction,
    Export,
    Workflow,
    Charts,
    Annotations,
    Parameters,
    TutorialCompleted,
    QuickTutorialDismissed,
    TipButton,
    ActionCatalog,
    AddParameter,
    ParametersDialog,
    QueryWindow,
    ImportFile,
    DeriveTable,
    ExpandTable,
    NEXT_STEPS,
}
