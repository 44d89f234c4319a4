/// <summary>
/// Undo step for adding a group: Undo takes it out of the work area and Restore puts it back at
/// its saved index and selects it.
/// </summary>
internal class GroupCommand:WorkAreaAction{protected Morph.CSContracts.Group group;protected int groupIndex;public GroupCommand(Morph.CSContracts.Group newGroup,int index){group=newGroup;groupIndex=index;}
public override void Undo(){WorkAreaAction.GetWorkArea().RemoveGroup(group);}
public override void Restore(){WorkAreaAction.GetWorkArea().AddGroup(group,groupIndex);WorkAreaAction.GetWorkArea().SelectedGroup=group;}
/// <summary>
/// Description reads group.Module.Name, so the group must belong to a module.
/// </summary>
public override string Description{get{return ResourceStrings.ResolveString(548436177)+group.Name+ResourceStrings.ResolveString(548436160)+group.Module.Name;}}
public override bool IsGrouped(){return true;}}
