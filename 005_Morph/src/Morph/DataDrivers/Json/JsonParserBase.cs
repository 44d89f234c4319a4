namespace Morph.DataDrivers.Json.Parsers {
    /// <summary>
    /// Base for parsers that fill a shared ColumnTable. Each ParseJTokens call reports how many
    /// rows it contributed.
    /// </summary>
    public abstract class JsonParserBase {
        internal readonly ColumnTable columnBuilder;
        protected abstract void _ProcessJTokens(System.Collections.Generic.IList<Newtonsoft.Json.Linq.JToken> tokens, System.Threading.CancellationToken cancellationToken);
        public JsonParserBase() {
            columnBuilder = new ColumnTable();
        }
        /// <summary>
        /// Always returns at least 1. When no rows are produced, an empty value goes into every
        /// column so that the source row still maps to one output row.
        /// </summary>
        public int ParseJTokens(Newtonsoft.Json.Linq.JToken[] jTokens, System.Threading.CancellationToken cancellationToken) {
            // The row count is measured before and after, because columnBuilder keeps rows from
            // earlier calls.
            int rowsBefore = columnBuilder.GetRowIndex();
            _ProcessJTokens(jTokens, cancellationToken);
            int addedRows = columnBuilder.GetRowIndex() - rowsBefore;
            if (addedRows == 0) {
                columnBuilder.AddNothingToAll();
                return 1;
            }
            return addedRows;
        }
        public Morph.FSContracts.ProtoColumn[] GetProtoColumns() {
            return columnBuilder.GetColumns();
        }
    }
}
