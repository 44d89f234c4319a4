using Morph.CSContracts;

internal sealed class GroupTitle : GroupCommand
{
    public GroupTitle(Group pGroup, int index) : base(pGroup, index)
    {
    }

    public override string Description => "Info: " + group.Name;
}
