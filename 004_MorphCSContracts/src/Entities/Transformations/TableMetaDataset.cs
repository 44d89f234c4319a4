/*
 * Presents a table as a MetaDataset whose dataset is the first output of the table's last
 * transformation.
 */
using System;
using System.Linq;
using Morph.FSContracts;
using System.Diagnostics.Contracts;

namespace Morph.CSContracts.Entities.Transformations
{
    public class TableMetaDataset : MetaDataset
    {
        public TableMetaDataset(Table table)
        {
            this.table = table;
        }

        private Table table;

        public override Table Table
        {
            get { return table; }
        }

        public override TransformationBase Transformation
        {
            get
            {
                // With no transformations, Transformation is null, so Dataset is null and IsValid
                // is false.
                if (Util.IsListNullOrEmpty(table.Transformations))
                    return null;
                else
                    return table.Transformations.Last();
            }
        }

        public override Dataset Dataset
        {
            get
            {
                if (Transformation != null)
                    return Transformation.FirstOutput.Dataset;
                else
                    return null;
            }
            set
            {
                // Always throws: this dataset changes only through the last transformation's
                // output.
                throw new Exception("Unexpected call to set property 'Dataset'.");
            }
        }

        /// <summary>
        /// True if the last transformation for this table is defined and has a valid output.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return Transformation != null && Transformation.IsOutputValid;
            }
        }
    }
}
