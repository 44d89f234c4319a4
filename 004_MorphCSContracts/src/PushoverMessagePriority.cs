namespace Morph.CSContracts
{
    ///<summary>
    /// Message priority level
    ///</summary>
    public enum PushoverMessagePriority
    {
        ///<summary>
        /// Low priority
        ///</summary>
        Low,
        ///<summary>
        /// Normal priority
        ///</summary>
        Normal,
        ///<summary>
        /// High priority
        ///</summary>
        High
    }
}
