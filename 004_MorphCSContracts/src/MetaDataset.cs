using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.CSContracts
{
    /// <summary>
    /// Holds a computed Dataset (an action's input or output); a null Dataset means not yet calculated.
    /// A plain holder (new MetaDataset(dataset), as the report views make one for their query result)
    /// keeps the dataset it is given; the model's holders read theirs from the model.
    /// </summary>
    public class MetaDataset
    {
        public MetaDataset()
        {
        }

        public MetaDataset(Dataset dataset)
        {
            Dataset = dataset;
        }

        public virtual Dataset Dataset { get; set; }

        public static bool IsCalculated(MetaDataset mds)
        {
            // False for both a missing holder and a holder whose Dataset has not been computed.
            return mds != null && mds.Dataset != null;
        }

        /// <summary>Whether this holder's Dataset has been computed (the column bar asks its table's output).</summary>
        public bool IsCalculated() => IsCalculated(this);

        public static void Invalidate(MetaDataset mds)
        {
            // Unlike IsCalculated, this does not accept null.
            mds.Dataset = null;
        }

        /// <summary>
        /// A holder with no dataset, for a place that has no input.
        /// </summary>
        public static MetaDataset Empty()
        {
            return new EmptyMetaDataset();
        }

        /// <summary>
        /// True when the dataset is calculated and has a column of the given name.
        /// </summary>
        public static bool Contains(MetaDataset mds, string columnName)
        {
            if (!IsCalculated(mds) || columnName == null)
            {
                return false;
            }
            FSharpOption<int> index = mds.Dataset.FindFieldIndex(columnName);
            return index != null;
        }

        /// <summary>
        /// The cell of the named column in the first row. Throws when the dataset is not calculated, has no such
        /// column or has no rows.
        /// </summary>
        public static Cell GetFirstValue(MetaDataset mds, string columnName)
        {
            if (!IsCalculated(mds))
            {
                throw new Exception("The input dataset is not calculated, so the first value of column " + columnName + " is not known.");
            }

            FSharpOption<int> index = mds.Dataset.FindFieldIndex(columnName);
            if (index == null)
            {
                throw new Exception("Column " + columnName + " does not exist in the input dataset.");
            }

            if (mds.Dataset.IsEmpty)
            {
                throw new Exception("The input dataset has no rows, so column " + columnName + " has no first value.");
            }

            return mds.Dataset.RefCell(index.Value, 0);
        }

        /// <summary>
        /// The column names of the calculated dataset, followed by currentName when it is given and not among them
        /// (so that a stored name stays selectable before the dataset is calculated).
        /// </summary>
        public static IEnumerable<string> GetKnownColumnNames(MetaDataset mds, string currentName = null)
        {
            List<string> names = IsCalculated(mds) ? mds.Dataset.FieldNames.ToList() : new List<string>();
            if (!string.IsNullOrEmpty(currentName) && !names.Contains(currentName))
            {
                names.Add(currentName);
            }
            return names;
        }

        private sealed class EmptyMetaDataset : MetaDataset
        {
            public override Dataset Dataset
            {
                get { return null; }
                set { }
            }
        }
    }
}
