/*
 * Exposes the used vocabulary of one referenced field as a size and a cell lookup by index.
 */
namespace Morph.FSContracts.Profiling
{
    public interface IFacetVocabularyProxy
    {
        Field ReferencedField { get; }

        int UsedVocabularySize { get; }

        Cell UsedVocabCellByIdx(int idx);
    }
}
