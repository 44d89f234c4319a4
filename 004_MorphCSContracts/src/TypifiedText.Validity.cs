using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;

namespace Morph.CSContracts
{
    public partial class TypifiedText
    {
        /// <summary>
        /// True when ValidateProperties would report nothing (the errors themselves are dropped).
        /// </summary>
        public bool ArePropertiesValid(bool isRequired, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            return ValidateProperties(new ErrorCollection(), string.Empty, isRequired, parameters, metaDataset);
        }
    }
}
