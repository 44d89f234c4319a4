namespace Morph.Server.BusinessLogic.Boards.Issues.Events
{
    /// <summary>
    /// The names the journal records the issue events under (the other issue events name theirs in place:
    /// "issue.updated", "issue.deleted").
    /// </summary>
    public static class EventName
    {
        public static class Issue
        {
            public static class Item
            {
                public const string created = "issue.created";
                public const string updated = "issue.updated";
            }
        }
    }
}
