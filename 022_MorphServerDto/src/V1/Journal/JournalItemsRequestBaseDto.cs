namespace Morph.Server.Dto.V1.Journal
{
    /// <summary>
    /// String keys for the journal groups, kept as constants rather than an enum.
    /// </summary>
    public class JournalEntityGroupType
    {
        public const string Workflows = "workflows";
        public const string UserActions = "user-actions";
    }

    public abstract class JournalItemsRequestBaseDto<TFilter>
        where TFilter : JournalFilterBaseDto
    {       
        /// <summary>
        /// Without a token, paging starts in the forward direction.
        /// </summary>
        public NavigationDirectionDto Direction { get; set; } = NavigationDirectionDto.Forward;
        /// <summary>
        /// Ushort limits a page to at most 65535 items, and the default is 100.
        /// </summary>
        public ushort MaxItems { get; set; } = 100;

        /// <summary>
        /// This token is used for requesting a specific set of journal items.
        /// For example, if a client has already seen the latest 200 items
        /// and wants to obtain information since the items it has not seen,
        /// the client needs to request items in backward direction with the
        /// continuation token of the last couple seen items set.
        /// </summary>
        public string ContinuationToken { set; get; }

        public TFilter Filter { get; set; }
    }
}
