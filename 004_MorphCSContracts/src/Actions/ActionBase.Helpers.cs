namespace Morph.CSContracts.Actions
{
    public abstract partial class ActionBase
    {
        /// Collect several column names of this action at once (CollectColumnNames(LabelsColumnName,
        /// DataColumnName)); null names are skipped, as CollectColumnNames(name) does.
        protected void CollectColumnNames(string name, params string[] names)
        {
            CollectColumnNames(name);
            foreach (string n in names)
            {
                CollectColumnNames(n);
            }
        }

        /// The base copy of this action as a new T, as Clone<T>() makes it (CloneBaseForType<SequenceAction>()).
        protected T CloneBaseForType<T>() where T : ActionBase, new()
        {
            return Clone<T>();
        }
    }
}
