/*
 * Abstract link between a transformation, a table and a computed Dataset: IsCalculated needs both
 * the object and its Dataset to be non-null, and Invalidate clears Dataset.
 */
using Morph.FSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
	public abstract class MetaDataset
	{
		public static bool IsCalculated(MetaDataset mds)
		{
			return mds != null && mds.Dataset != null;
		}

		public static void Invalidate(MetaDataset mds)
		{
			mds.Dataset = null;
		}

		public abstract TransformationBase Transformation { get; }

		public abstract Table Table { get; }

		public abstract Dataset Dataset { get; set; }
	}
}
