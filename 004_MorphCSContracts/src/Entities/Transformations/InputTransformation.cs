	using Morph.CSContracts.Documentation;
	using Morph.CSContracts.Errors;
	using Morph.FSContracts;

	namespace Morph.CSContracts.Entities.Transformations
	{
		/// <summary>
		/// Defines a transformation supplying a dataset for its subsequent transformations.
		/// </summary>
  [Tags(new [] { "Create" })]
  [HelpTopic("input")]
  [DisplayName("Input")]
  [StartTransformation]
  [MiniHelp("Obtain input dataset from another project. That project should use Call transformation to "
    + @"pass the dataset into this project.")]
		public class InputTransformation : TransformationBase
		{
      #region Public properties

      private Morph.FSContracts.Dataset dataset;

		  /// <summary>
      /// Gets or sets the dataset represented by this transformation.
      /// </summary>
      /// <value>The dataset.</value>
      /// <remarks>The current implementation uses in-memory dataset.</remarks>
      public Morph.FSContracts.Dataset Dataset
      {
        get { return dataset; }
        set
        {
          dataset = value;
          // Setting the dataset also publishes it on the first output, so downstream steps see it
          // without a separate update.
          FirstOutput.Dataset = dataset;
        }
      }

      #endregion

			/// <summary>
      /// Initializes a new instance of the <see cref="InputTransformation"/> class.
			/// </summary>
      public InputTransformation() : base(noFirstInput, onePrimaryOutput) 
			{
				// The backing field is set directly, so FirstOutput is not updated here.
				dataset = new Morph.FSContracts.Dataset();
        // Marked as edited at creation.
        IsEdited = true;
			}

			#region Public overrides

      /// <summary>
      /// Deep clones this instance of the transformation.
      /// </summary>
      /// <returns>The clone of this instance.</returns>
      public override TransformationBase Clone() 
			{
				// NOTE Input transformations are not cloned together with the project.
				return new InputTransformation();
			}

      /// <summary>
      /// Gets the short transformation description based on its properties.
      /// </summary>
    	public override string Description {
				get
        {
          return Resources.InputData;
        }
      }

      /// <summary>
      /// Generates the documentation item for this transformation.
      /// </summary>
      /// <param name="step">The step item to populate.</param>
      public override void GenerateDocumentation(Step step) 
			{
				step.Description.AddText(Resources.DocInput);
			}

			#endregion
		}
	}
