namespace Morph.DataServices {
  public static class EditDistance {
    internal static int ComputeBoundedDistance(string a, string b, int maxDistance) {
      int rowIndex, columnIndex;
      int[] currentRow, transpositionRow, previousRow;
      int minimum;
      int insertCost, deleteCost, substituteCost, transposeCost, best, current;
      object[] formatArgs;
      string message;
      // Each row has one cell per prefix of b, counting the empty prefix, so column j holds the
      // cost of reaching b's first j characters.
      var rowLength = b.Length + 1;
      if (rowLength < 0) {
        formatArgs =
          new object[] {
            Microsoft.FSharp.Core.LanguagePrimitives.ErrorStrings
              .InputMustBeNonNegativeString, FormatStringSource.awh(-1288353294),
            rowLength
          };
        message = string.Format(FormatStringSource.awh(-1288353282), formatArgs);
        throw new System.ArgumentException(
          message,
          FormatStringSource.awh(-1288353294));
      }

      // Row 0: turning an empty prefix of a into b's first j characters takes j insertions.
      var initialRow = new int[rowLength];
      for (columnIndex = 0; columnIndex < initialRow.Length; columnIndex++) {
        initialRow[columnIndex] = columnIndex;
      }

      // Three arrays rotate through the loop: previousRow is row i-1, transpositionRow is row i-2
      // (needed only for swaps) and currentRow is row i.
      previousRow = initialRow;
      transpositionRow =
        Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<int>(rowLength);
      currentRow = Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<int>(rowLength);
      minimum = int.MaxValue;
      rowIndex = 1;
      // minimum is the smallest cell seen in any row so far and is never reset. Row 1 always runs,
      // and later rows run only while that minimum is at most maxDistance.
      while (rowIndex <= a.Length &&
             (minimum <= maxDistance ||
              rowIndex == 1)) {
        currentRow[0] = rowIndex;
        var sourceChar = a[rowIndex - 1];
        for (columnIndex = 1; columnIndex < b.Length + 1; columnIndex++) {
          var targetChar = b[columnIndex - 1];
          var cost = sourceChar != targetChar ? 1 : 0;
          insertCost = previousRow[columnIndex] + 1;
          deleteCost = currentRow[columnIndex - 1] + 1;
          substituteCost = previousRow[columnIndex - 1] + cost;
          best = insertCost >= deleteCost ? deleteCost : insertCost;
          currentRow[columnIndex] = substituteCost < best
            ? substituteCost
            : best;
          // When a's last two characters are b's last two swapped, the swap is costed from the
          // cell two rows and two columns back. For a="ab", b="ba" this gives 0 + cost('b','a') =
          // 1.
          if (rowIndex > 1
              && columnIndex > 1
              && a[rowIndex - 1] == b[columnIndex - 2]
              && a[rowIndex - 2] == b[columnIndex - 1]) {
            transposeCost = transpositionRow[columnIndex - 2] + cost;
            current = currentRow[columnIndex];
            currentRow[columnIndex] = current < transposeCost
              ? current
              : transposeCost;
          }

          if (currentRow[columnIndex] < minimum) {
            minimum = currentRow[columnIndex];
          }
        }

        // The row array two steps back is reused as the next currentRow. Column 0 is set and each
        // later column is written before it is read, so its old values never leak in.
        var recycledRow = transpositionRow;
        transpositionRow = previousRow;
        previousRow = currentRow;
        currentRow = recycledRow;
        rowIndex++;
      }

      var result = previousRow[b.Length];
      if (result > maxDistance)
        return maxDistance;
      return result;
    }
    /// <summary>Determines the Damerau-Levenshtein distance between the two given strings, given a specified threshold. The result is capped at the threshold.</summary>
    public static int DamerauLevenshtein(
      string source,
      string target,
      int threshold) {
      // The static Equals also returns true when both are null.
      if (string.Equals(source, target)) {
        return 0;
      }

      if (string.IsNullOrEmpty(source)) {
        return System.Math.Min(target == null ? 0 : target.Length, threshold);
      }

      if (string.IsNullOrEmpty(target)) {
        return System.Math.Min(source.Length, threshold);
      }

      var lengthDifference = source.Length - target.Length;
      var absoluteDifference = System.Math.Abs(lengthDifference);
      // The length gap is a lower bound on the distance. For "abcdef" and "ab" with threshold 3,
      // the gap of 4 returns 3 without filling the table.
      if (absoluteDifference > threshold) {
        return threshold;
      }

      // The longer string becomes a, so the rows follow it. With equal lengths, target goes first.
      if (!(source.Length > target.Length)) {
        return ComputeBoundedDistance(target, source, threshold);
      }

      return ComputeBoundedDistance(source, target, threshold);
    }
  }
}
