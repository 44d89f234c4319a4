namespace Morph.Server.FSLogic.ActionsJournal
{
    /// <summary>
    /// The limits the journal keeps when it writes a run's errors: how many errors of a collection, and how long a
    /// message or a location text may be (set by App.Connectors.ErrorSerializationSetup).
    /// </summary>
    public static class MorphErrorSerializer
    {
        public static int MAX_ERRORS_PER_COLLECTION;

        public static int MAX_MESSAGE_LEN;

        public static int MAX_LOCATION_LEN;
    }
}
