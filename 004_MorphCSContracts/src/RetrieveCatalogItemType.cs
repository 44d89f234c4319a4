using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// AL catalog item type
    ///</summary>
    public enum RetrieveCatalogItemType
    {
        ///<summary>
        /// Dataset
        ///</summary>
        [Description("Dataset")]
        Dataset,

        ///<summary>
        /// File
        ///</summary>
        [Description("File")]
        File,

        ///<summary>
        /// URL
        ///</summary>
        [Description("URL")]
        Url
    }
}
