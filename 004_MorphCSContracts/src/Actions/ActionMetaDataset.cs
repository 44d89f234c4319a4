using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The output dataset of one action; the action's table is the table the action stands in. Empty() gives a
    /// holder bound to no action holding the empty dataset, for a first action that has no input (as
    /// TransformationMetaDataset.Empty does).
    /// </summary>
    public class ActionMetaDataset : ModelMetaDataset
    {
        private readonly ActionBase action;
        private Dataset dataset;

        public ActionMetaDataset(ActionBase action)
        {
            this.action = action;
        }

        public override ActionBase Action => action;

        public override Table Table => action?.Table;

        public override Dataset Dataset
        {
            get { return dataset; }
            set { dataset = value; }
        }

        public static new ActionMetaDataset Empty()
        {
            return new ActionMetaDataset(null) { Dataset = Morph.DataServices.DatasetModule.empty };
        }
    }
}
