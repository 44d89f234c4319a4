/*
 * Provides an action that holds a dataset and passes it on through its first output. A new
 * instance starts with an empty dataset and is flagged as edited. Each assignment to the Dataset
 * property stores the value first and then hands it to the first output, so both agree after the
 * setter runs.
 */
namespace Morph.CSContracts.Transformations
{
    [Morph.CSContracts.Attributes.ActionCategory("Create", new string[] { "Input" })]
    [Morph.CSContracts.Attributes.MiniHelp("Obtain the input dataset from another project. That project should use Call action to pass its dataset into this project.")]
    [Morph.CSContracts.Attributes.DisplayName("Input")]
    [Morph.CSContracts.Attributes.HelpTopic("input")]
    public class InputTransformation : ActionBase
    {
        public InputTransformation()
      : base(0, 1)
        {
            // Starts empty until a dataset is assigned; the constructor doesn't push this value to
            // the output.
            this.dataset = Morph.FSContracts.DatasetModule.empty;
            this.IsEdited = true;
        }
        private Morph.FSContracts.Dataset dataset;
        private Morph.FSContracts.Dataset GetDataset()
        {
            return this.dataset;
        }
        private void SetDataset(Morph.FSContracts.Dataset value)
        {
            this.dataset = value;
        }
        public Morph.FSContracts.Dataset Dataset
        {
            get
            {
                return this.GetDataset();
            }
            set
            {
                this.SetDataset(value);
                // Reads back through the getter after storing, so the output receives exactly the
                // stored dataset; without this line the output would keep its previous dataset.
                this.FirstOutput.Dataset = this.GetDataset();
            }
        }
        public override string Description
        {
            get
            {
                return ad.kd(-1639551222);
            }
        }
        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Morph.CSContracts.Documentation.Appendices appendices)
        {
            step.Description.AddText(ad.kd(-1639551107), null);
        }
    }
}
