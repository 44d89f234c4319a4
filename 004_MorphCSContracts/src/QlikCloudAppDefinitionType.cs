using System.Collections.Generic;

namespace Morph.CSContracts
{
    ///<summary>
    /// Qlik Cloud application definition type
    ///</summary>
    public enum QlikCloudAppDefinitionType
    {
        ///<summary>
        /// List applications
        ///</summary>
        List,
        ///<summary>
        /// Parameter containing app ID
        ///</summary>
        Parameter
    }
}
