using Morph.CSContracts.Actions;

namespace Morph.Client.Resources
{
    // The texts and names of the Google Search Console import editor (Morph/Actions/Import_GoogleSearchConsole_Action.xaml.cs):
    // resource classes the tree does not hold; each text is read off its name and its call site.

    /// <summary>
    /// The tags of the editor's dimension check boxes: the Search Console dimension names that the action stores in
    /// Dimensions and the driver sends as the query's dimensions.
    /// </summary>
    internal static class ConstantCbTag
    {
        public const string date = "date";
        public const string query = "query";
        public const string page = "page";
        public const string country = "country";
        public const string device = "device";
        public const string searchAppearance = "searchAppearance";
    }

    /// <summary>
    /// The names the editor records its changes under: the action's property names (the undo sets them back by name).
    /// </summary>
    internal static class ConstantActionPropertyNames
    {
        public const string DataConnectorDefinition = nameof(ImportGoogleSearchConsoleAction.DataConnectorDefinition);
        public const string SiteUrl = nameof(ImportGoogleSearchConsoleAction.SiteUrl);
        public const string Dimensions = nameof(ImportGoogleSearchConsoleAction.Dimensions);
    }

    internal static class ConstantMessages
    {
        public const string MsgDataSource = "Data source";
        public const string MsgPickSite = "Pick a site";
        // The failure's own message follows this prefix.
        public const string MsgFailedToFetchListOfSites = "Failed to fetch the list of sites: ";
    }

    internal static class ConstantTooltips
    {
        public const string SiteUrl = "Site URL";
    }

    internal static class ConstantErrorMessages
    {
        public const string ErrorNoSiteFound = "No site found.";
    }
}
