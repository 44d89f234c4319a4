using Morph.CSContracts;

/// <summary>
/// Undoable switch of the start module between two modules.
/// </summary>
internal sealed class StartModuleCommand : WorkAreaAction {
    private readonly Module moduleToDeactivate;
    private readonly Module moduleToActivate;

    public StartModuleCommand(Module moduleToDeactivate, Module moduleToActivate) {
        this.moduleToDeactivate = moduleToDeactivate;
        this.moduleToActivate = moduleToActivate;
    }

    /// <summary>
    /// Undo and redo set the flag to opposite modules; the Undo and Restore pairing must stay
    /// crossed like this.
    /// </summary>
    public override void Undo() {
        WorkAreaAction.GetModuleBar().SetStartModuleFlag(this.moduleToActivate);
    }

    public override void Restore() {
        WorkAreaAction.GetModuleBar().SetStartModuleFlag(this.moduleToDeactivate);
    }

    public override string Description {
        get { return ResourceStrings.ResolveString(548437636) + this.moduleToDeactivate.Name; }
    }
}
