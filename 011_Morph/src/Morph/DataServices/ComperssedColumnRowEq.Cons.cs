using Morph.FSContracts;

namespace Morph.DataServices {
  public partial class ComperssedColumnRowEq {
    /// <summary>
    /// Compares rows of baseColumn (the looked-up side) with rows of auxColumn (the indexed side)
    /// by cell value, each through its own vocabulary.
    /// </summary>
    public ComperssedColumnRowEq(CompressedColumn baseColumn, CompressedColumn auxColumn) {
      baseVocabulary = baseColumn.Vocabulary;
      baseVector = baseColumn.Vector;
      auxVocabulary = auxColumn.Vocabulary;
      auxVector = auxColumn.Vector;
    }
  }
}
