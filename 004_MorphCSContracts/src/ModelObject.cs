using Morph.CSContracts.Actions;

namespace Morph.CSContracts
{
    /// <summary>
    /// An object of a module's diagram that holds a sequence of actions, such as a table; it has a name unique in
    /// its module.
    /// </summary>
    public abstract class ModelObject
    {
        public abstract string Name { get; set; }

        public abstract ActionCollection Actions { get; set; }
    }
}
