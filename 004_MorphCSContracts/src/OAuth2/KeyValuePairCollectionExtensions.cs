namespace Morph.CSContracts
{
    public static class KeyValuePairCollectionExtensions
    {
        /// <summary>
        /// Adds a pair; this lets a collection initializer list pairs as { "key", "value" } (the
        /// OAuth2 configurations' extra parameters are written that way).
        /// </summary>
        public static void Add(this KeyValuePairCollection collection, string key, string value)
            => collection.Add(new KeyValuePair(key, value));
    }
}
