namespace Morph.Engine
{
    public partial class Model
    {
        /// <summary>
        /// Where the errors and warnings of the last run that belong to no single action are
        /// recorded: the model's module.
        /// </summary>
        public Morph.CSContracts.Module RunInfo => ModuleValue;
    }
}
