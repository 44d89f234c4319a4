namespace Morph.CSContracts
{
    ///<summary>
    /// On behalf of - channel type
    ///</summary>
    public enum TeamsBotChannelSelectionType
    {
        /// <summary>
        /// Values are implicit from zero; inserting a member shifts every later value.
        /// </summary>
        PickFromList,
        ChannelUrl,
        IdAsParameter,
        IdAsFirstColumnValue
    }
}
