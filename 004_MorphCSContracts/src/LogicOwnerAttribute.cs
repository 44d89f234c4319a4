using System;

namespace Morph.CSContracts
{
    /// <summary>
    /// The owner of a class's logic, beside UiOwnerAttribute for its user interface. Only one owner per class is
    /// allowed, and derived classes inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class LogicOwnerAttribute : Attribute
    {
        private readonly CodeOwners owner;

        public LogicOwnerAttribute(CodeOwners owner)
        {
            this.owner = owner;
        }

        public CodeOwners Owner => this.owner;
    }
}
