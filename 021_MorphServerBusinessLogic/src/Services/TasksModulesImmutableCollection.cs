/*
 * Specialises ImmutableDictionaryCollection for SpaceTasksFeatureModule. The New override wraps a
 * given element list in a fresh instance of this class, so collections the base creates through it
 * keep this type.
 */
using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Services;

public class TasksModulesImmutableCollection : ImmutableDictionaryCollection<SpaceTasksFeatureModule, TasksModulesImmutableCollection>
{
    public TasksModulesImmutableCollection(IEnumerable<SpaceTasksFeatureModule> modules) : base(modules)
    {
    }

    public TasksModulesImmutableCollection()
    {
    }

    protected override TasksModulesImmutableCollection New(List<SpaceTasksFeatureModule> elements)
    {
        return new TasksModulesImmutableCollection(elements);
    }
}
