using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts
{
    public partial class TypifiedPath
    {
        /// <summary>
        /// True when ValidateProperties reports nothing for the path.
        /// </summary>
        public bool ArePropertiesValid(bool isRequired, Project proj, ParameterCollection parameters, MetaDataset metaDataset = null, bool acceptPathFromMetaDataset = false)
        {
            var err = new ErrorCollection();
            ValidateProperties(err, string.Empty, isRequired, proj, parameters, metaDataset, acceptPathFromMetaDataset);
            return err.IsSuccess;
        }
    }
}
