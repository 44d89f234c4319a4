/// <summary>
/// Writes a dataset item by delegating each of its fields to another writer. It first writes the
/// field count, then for each field uses the first writer in the array whose CanWrite accepts that
/// field. The order of the writers array therefore decides which writer wins when several accept
/// the same item type. A field that no writer accepts stops the write with an exception.
/// </summary>
internal sealed class ProtoWriterSet : Morph.DataDrivers.Hibc.HIBC01.WriterBase {
    private readonly Morph.DataDrivers.Hibc.HIBC01.WriterBase[] writers;
    public ProtoWriterSet(Morph.DataDrivers.Hibc.HIBC01.WriterBase[] writers) {
        this.writers = writers;
    }
    public override bool CanWrite(Morph.DataDrivers.Hibc.ItemBase item) {
        return item is Morph.DataDrivers.Hibc.Items.DatasetItem;
    }
    protected override void WriteContent(System.IO.BinaryWriter writer, Morph.DataDrivers.Hibc.ItemBase item, System.Threading.CancellationToken cancellationToken) {
        // Assumes the item is a DatasetItem, as CanWrite only accepts that type.
        Morph.DataDrivers.Hibc.ItemBase[] fields = ((object)item as Morph.DataDrivers.Hibc.Items.DatasetItem).Fields;
        // Cancellation is checked once here, before anything is written. After that, the token is
        // only passed on to each field writer.
        cancellationToken.ThrowIfCancellationRequested();
        // BinaryWriter.Write(int) emits the count as a four-byte little-endian integer, before any
        // field content.
        writer.Write(fields.Length);
        Morph.DataDrivers.Hibc.ItemBase[] items = fields;
        for (int i = 0; i < items.Length; i++) {
            // A new matcher per field holds the current field so that the FirstOrDefault predicate
            // can test each writer against it.
            ProtoWriterSet.ItemMatcher matcher = new ProtoWriterSet.ItemMatcher();
            matcher.item = items[i];
            Morph.DataDrivers.Hibc.HIBC01.WriterBase fieldWriter = System.Linq.Enumerable.FirstOrDefault<Morph.DataDrivers.Hibc.HIBC01.WriterBase>(writers, new System.Func<Morph.DataDrivers.Hibc.HIBC01.WriterBase, bool>(matcher.Matches));
            if (fieldWriter != null) {
                fieldWriter.Write(writer, matcher.item, cancellationToken);
            } else {
                throw new System.Exception("No writer for Hibc01 Item \"" + matcher.item.Type);
            }
        }
    }
    /// <summary>
    /// Carries one field into the predicate that picks a writer for it.
    /// </summary>
    private sealed class ItemMatcher {
        public Morph.DataDrivers.Hibc.ItemBase item;
        public ItemMatcher() {
        }
        internal bool Matches(Morph.DataDrivers.Hibc.HIBC01.WriterBase writer) {
            return writer.CanWrite(item);
        }
    }
}
