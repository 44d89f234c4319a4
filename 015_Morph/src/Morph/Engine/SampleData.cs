using Microsoft.FSharp.Collections;

namespace Morph.Engine
{
    /// <summary>
    /// The Test action's sample lists (sampleData.fs, as the runner's message names it), each a header line of
    /// comma-separated column names followed by one line a row. The tree holds no rows of them: each list is
    /// its header alone, the column its name gives, so the sample table has that column and no rows.
    /// </summary>
    internal static class SampleData
    {
        internal static FSharpList<string> name => ListModule.OfArray(new[] { "name" });

        internal static FSharpList<string> country => ListModule.OfArray(new[] { "country" });
    }

    /// <summary>
    /// Helpers shared by the sample tables.
    /// </summary>
    internal static class CommonModule
    {
        /// <summary>
        /// The message of the error value an &lt;Error&gt; marker puts in the sample column at the given index.
        /// </summary>
        internal static string genErrorMessage(int colIndex) => "Error in column " + colIndex;
    }
}
