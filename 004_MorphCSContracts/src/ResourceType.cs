namespace Morph.CSContracts
{
    ///<summary>
    /// System static resource type
    ///</summary>
    public enum ResourceType
    {
        ///<summary>
        /// Static image
        ///</summary>
        Image
    }
 }
