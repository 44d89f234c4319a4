namespace Morph.Engine
{
    public abstract partial class AggregationType
    {
        /// <summary>
        /// The case tags as F# gives them to a union (Subtotal reads them); the values follow the
        /// order of the cases.
        /// </summary>
        public static class Tags
        {
            public const int TextAggregation = 0;
            public const int NumberAggregation = 1;
            public const int IntAggregation = 2;
            public const int CellAggregation = 3;
        }
    }
}
