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

        /// <summary>
        /// The worksheet tab the object stands on; set when it is added to a tab's model objects.
        /// </summary>
        public Tab Tab { get; set; }

        /// <summary>
        /// Set when the object's entry was taken off the report; a tab whose report still points at such an
        /// object does not load.
        /// </summary>
        public bool IsReportObjectRemoved { get; set; }

        /// <summary>
        /// The size and state of the object's box in the workspace (a table keeps and saves its own).
        /// </summary>
        public virtual double Width { get; set; }

        public virtual double Height { get; set; }

        public virtual TableState State { get; set; }
    }
}
