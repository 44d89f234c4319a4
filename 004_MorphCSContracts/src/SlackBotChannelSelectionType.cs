namespace Morph.CSContracts
{
    ///<summary>
    /// Channel selection type
    ///</summary>
    public enum SlackBotChannelSelectionType
    {
        /// <summary>
        /// Members carry no explicit values, so declaration order fixes their numbers.
        /// </summary>
        PickFromList,
        ChannelNameAsParameter,
        ChannelNameAsFirstColumnValue
    }
}
