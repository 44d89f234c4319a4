using System;

namespace Morph.CSContracts
{
    ///<summary>
    /// AL RetrieveCatalogItem result type
    ///</summary>
    public enum RetrieveCatalogItemResultType
    {
        ///<summary>
        /// Action output
        ///</summary>
        ActionOutput,

        ///<summary>
        /// File
        ///</summary>
        File
    }
}
