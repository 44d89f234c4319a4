namespace Morph.CSContracts.Actions
{
    public static class ServiceNowFilterCollectionExtensions
    {
        /// <summary>
        /// True when there is no collection or it holds no filter.
        /// </summary>
        public static bool IsNullOrEmpty(this ServiceNowFilterCollection filters)
        {
            return filters == null || filters.Count == 0;
        }
    }
}
