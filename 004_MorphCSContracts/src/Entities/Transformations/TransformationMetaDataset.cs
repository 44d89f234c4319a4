/*
 * Holds the dataset of one transformation output; Table comes from the transformation's Parent, so
 * it is null until the step is placed in a table.
 */
using Morph.FSContracts;
using Morph.CSContracts;
using System.Diagnostics.Contracts;

namespace Morph.CSContracts.Entities.Transformations
{
    public class TransformationMetaDataset : MetaDataset
    {
        public TransformationMetaDataset(TransformationBase transformation)
        {
            this.transformation = transformation;
        }

        private TransformationBase transformation;

        public override Table Table
        {
            get { return transformation.Table; }
        }

        public override TransformationBase Transformation
        {
            get { return transformation; }
        }

        private Dataset dataset;

        public override Dataset Dataset
        {
            get { return dataset; }
            set
            {
                // Setting null is how InvalidateOutput marks the output as not calculated.
                this.dataset = value;
            }
        }
    }
}
