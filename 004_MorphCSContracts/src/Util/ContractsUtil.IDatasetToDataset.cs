using System.Threading;
using Morph.FSContracts;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The dataset itself when it is a Dataset; any other IDataset is read into a new Dataset of its fields
        /// (the desktop sends a table's data to a module and picks sandbox tables through it).
        /// </summary>
        public static Dataset IDatasetToDataset(IDataset dataset)
        {
            if (dataset == null)
            {
                return null;
            }
            return dataset as Dataset ?? new Dataset(dataset.ToFields(CancellationToken.None));
        }
    }
}
