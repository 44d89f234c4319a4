using System.Threading;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Profiling.Domain
{
  public static partial class FieldProfileInfoModule
  {
    /// <summary>
    /// Keeps the rows holding a selected value of the vocabulary as the field's row selection
    /// (None when the whole vocabulary is selected); the counts stay as they are.
    /// </summary>
    public static FieldProfileInfo selectUniqueValues(CancellationToken token, VocabularySelection uniqueValuesSelection, FieldProfileInfo fieldProfileInfo)
    {
      return new FieldProfileInfo(
        fieldProfileInfo.profiledField,
        calculateVectorSelection(token, uniqueValuesSelection, fieldProfileInfo.profiledField),
        fieldProfileInfo.uniqueCounts,
        fieldProfileInfo.totalCounts,
        fieldProfileInfo.vocabulary,
        fieldProfileInfo.vocabularyVector,
        fieldProfileInfo.isOriginalUnique);
    }

    /// <summary>
    /// The profile as it stands without a selection of its own, counted again over the rows of
    /// the view.
    /// </summary>
    public static FieldProfileInfo reset(CancellationToken token, FSharpOption<int[]> viewSelectionVector, FieldProfileInfo fieldProfileInfo)
    {
      return applyViewSelectionVector(token, viewSelectionVector, new FieldProfileInfo(
        fieldProfileInfo.profiledField,
        null,
        fieldProfileInfo.totalCounts,
        fieldProfileInfo.totalCounts,
        fieldProfileInfo.vocabulary,
        fieldProfileInfo.vocabularyVector,
        fieldProfileInfo.isOriginalUnique));
    }
  }
}
