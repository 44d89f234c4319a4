namespace Morph.WebHook.ApiModels.WebTask
{
    public enum DomanRestrictionModeEnum
    {
        /// <summary>
        /// Any, WhiteList and BlackList follow as 1, 2 and 3.
        /// </summary>
        None = 0,
        /// <summary>
        /// Any email domain 
        /// </summary>
        Any,
        /// <summary>
        /// Only emails from the same domain are accepted, or from listed domains if not empty
        /// </summary>
        WhiteList,

        /// <summary>
        /// A list of email domains which cannot be added to web space, except if enumerated in the list of exclusions.
        /// If list is empty, no emails will be accepted unless enumerated in the list of exclusions. 
        /// </summary>
        BlackList,

        // The names the server's web space mappers give the modes.
        Inactive = Any,
        Whitelist = WhiteList,
        Blacklist = BlackList
    }
}
