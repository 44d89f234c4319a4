/*
 * Chooses how a cell set is serialized: as cells or LZ4-compressed binary.
 */
namespace Morph.CSContracts.Facets
{
    public enum CellSetSerializationFormat
    {
        Cells = 0,
        BinaryLZ4
    }
}
