using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Locations;
using Xunit;

namespace Morph.Tests.CSContracts;

// The error views (010 CallErrorView, RuntimeEventPanelBase, 013 ErrorsReport) test a location for ModuleLocation first
// and take the table and the action's position only from an ActionLocation: an action's location is no module location.
public sealed class ActionLocationTests
{
    [Fact]
    public void Action_location_is_told_apart_from_a_module_location_and_leads_to_its_action()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var action = new SandboxAction();
        table.Actions.Add(action);

        Location location = Location.Of(action);

        Assert.False(location is ModuleLocation);
        var actionLocation = Assert.IsType<ActionLocation>(location);
        Assert.Equal(project.StartModule.Name, actionLocation.ModuleName);
        Assert.Equal(0, actionLocation.Position);
        Assert.Same(action, actionLocation.FindAction(project));
    }
}
