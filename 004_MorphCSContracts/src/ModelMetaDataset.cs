using Morph.CSContracts.Actions;

namespace Morph.CSContracts
{
    /// <summary>
    /// A dataset holder that belongs to the project model: the output of an action, or of a table (its last
    /// action).
    /// </summary>
    public abstract class ModelMetaDataset : MetaDataset
    {
        public abstract Table Table { get; }

        public abstract ActionBase Action { get; }
    }
}
