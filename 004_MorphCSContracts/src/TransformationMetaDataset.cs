/*
 * Wraps a dataset slot that belongs to a transformation rather than to another model object such
 * as a table. TransformationBase creates one of these for each output it declares, and
 * TransformationCollection uses Empty as the placeholder first input of a transformation placed at
 * the head of a table.
 */
using Morph.CSContracts.Transformations;

namespace Morph.CSContracts
{
    /// <summary>
    /// A TransformationMetaDataset that does not represent other model object (such as a table)
    /// Currently used only for certain command transformations.
    /// </summary>
    public class TransformationMetaDataset : MetaDataset
    {
        #region Constructors

        public TransformationMetaDataset(TransformationBase transformation)
        {
            this.transformation = transformation;
        }

        #endregion

        #region Member variables

        private TransformationBase transformation;
        private FSContracts.Dataset dataset;

        #endregion

        #region Public properties

        public override Table Table
        {
            // The owning transformation's Table is its Parent cast to Table, so this is null when
            // there is no transformation or when the parent is not a table.
            get { return transformation == null ? null : transformation.Table; }
        }

        public override TransformationBase Transformation
        {
            get { return transformation; }
        }

        public override FSContracts.Dataset Dataset
        {
            get
            {
                return dataset;
            }
            set
            {
                dataset = value;
            }
        }

        #endregion

        #region Public methods

        public static TransformationMetaDataset Empty()
        {
            // With no transformation, both Table and Transformation are null; only Dataset is set,
            // to DatasetModule.empty.
            return new TransformationMetaDataset(null) { Dataset = Morph.DataServices.DatasetModule.empty };
        }

        #endregion
    }
}
