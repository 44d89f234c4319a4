/// <summary>
/// A navigation command for a target object. The constructor collects a named title-and-description
/// item, and for an unchanged action a modification-state item too, then passes the collection to
/// the base through AssignItems. Description puts a resolved resource prefix before the target's
/// name, choosing which name by the target's type.
/// </summary>
internal sealed class ObjectDescriptionItem : NavigationCommand {
  public ObjectDescriptionItem(object target, string title, string description) : base(target) {
    NamedItemCollection items = new NamedItemCollection(target);
    items.AddItem(ResourceStrings.ResolveString(548574720), title, description);
    NamedItemCollection collection = items;
    Morph.CSContracts.Actions.ActionBase actionBase = target as Morph.CSContracts.Actions.ActionBase;
    // Only an ActionBase target whose state is Unchanged gets this extra item, built with
    // Unchanged and Modified as its two values; any other target keeps only the title item.
    if (actionBase != null && actionBase.ModificationState == Morph.CSContracts.ModificationState.Unchanged) {
      collection.AddItem(ResourceStrings.ResolveString(548612258), Morph.CSContracts.ModificationState.Unchanged, Morph.CSContracts.ModificationState.Modified);
    }

    AssignItems(collection);
  }

  public override string Description
  {
    get
    {
      string text = string.Empty;
      Morph.CSContracts.Actions.ActionBase actionBase = GetTarget() as Morph.CSContracts.Actions.ActionBase;
      if (actionBase != null) {
        text = ResourceStrings.ResolveString(548437964) + actionBase.DisplayNameAndLocation;
      }
      // This chain runs after the ActionBase check, so a target that is also one of these types
      // gets its name here, replacing the action text; a target of none of the five types yields
      // an empty string.
      Morph.CSContracts.Table table = GetTarget() as Morph.CSContracts.Table;
      if (table != null) {
        text = ResourceStrings.ResolveString(548437964) + table.Name;
      } else {
        Morph.CSContracts.Group group = GetTarget() as Morph.CSContracts.Group;
        if (group != null) {
          text = ResourceStrings.ResolveString(548437964) + group.Name;
        } else {
          Morph.CSContracts.Module module = GetTarget() as Morph.CSContracts.Module;
          if (module != null) {
            text = ResourceStrings.ResolveString(548437964) + module.Name;
          } else {
            Morph.CSContracts.Analysis.AnalysisObject analysisObject = GetTarget() as Morph.CSContracts.Analysis.AnalysisObject;
            if (analysisObject != null) {
              text = ResourceStrings.ResolveString(548437964) + analysisObject.Name;
            }
          }
        }
      }
      return text;
    }
  }
}
