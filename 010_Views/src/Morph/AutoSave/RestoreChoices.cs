namespace Morph.AutoSave;

/// <summary>
/// What the user chose in the restore shadow copy dialog. The auto-save manager reads the
/// keep-the-original answer under the name KeepOriginal, which the dialog gives as DoNothing; a
/// closed dialog is Cancel.
/// </summary>
internal enum RestoreResult
{
    Restore,
    SaveAndOpen,
    DoNothing,
    KeepOriginal = DoNothing,
    Cancel
}

/// <summary>
/// What the user chose in the restore unsaved copy dialog. The auto-save manager reads the
/// decide-later answer under the name Ignore: the prompt is not shown again while the set of
/// unsaved copies is unchanged.
/// </summary>
internal enum RestoreChoice
{
    Restore,
    Discard,
    DecideLater,
    Ignore = DecideLater
}
