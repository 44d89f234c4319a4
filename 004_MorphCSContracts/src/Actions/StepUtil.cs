using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Documentation helpers for texts that an action runs outside the program (scripts, commands).
    /// </summary>
    public static class StepUtil
    {
        /// <summary>
        /// Adds the text as it is written: in the step while it has at most threshold lines, else as an
        /// appendix that the step refers to.
        /// </summary>
        public static void HandleExternalText(string text, Step step, Appendices appendices, int threshold)
        {
            text.AddDocumentationTextBlockPreformatted(step, appendices, threshold);
        }
    }
}
