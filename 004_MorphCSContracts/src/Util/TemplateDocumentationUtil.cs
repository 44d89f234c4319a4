using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Documents a text template as it is written: in the step while it has at most threshold lines, else as
    /// an appendix that the step refers to.
    /// </summary>
    public static class TemplateDocumentationUtil
    {
        public static void GenerateDocumentation(string template, Step step, Appendices appendices, int threshold)
        {
            template.AddDocumentationTextBlockPreformatted(step, appendices, threshold);
        }
    }
}
