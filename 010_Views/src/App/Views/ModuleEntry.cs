namespace App.Views
{
    /// <summary>
    /// One change of a module parameter that the module picker lists for confirmation: the parameter's name, the
    /// value it had and the value it gets.
    /// </summary>
    internal sealed class ModuleEntry
    {
        private readonly string name;
        private readonly string oldValue;
        private readonly string newValue;

        public ModuleEntry(string name, string oldValue, string newValue)
        {
            this.name = name;
            this.oldValue = oldValue;
            this.newValue = newValue;
        }

        /// <summary>
        /// The picker's list shows each entry by its text.
        /// </summary>
        public override string ToString()
        {
            return this.name + ": " + this.oldValue + " -> " + this.newValue;
        }
    }
}
