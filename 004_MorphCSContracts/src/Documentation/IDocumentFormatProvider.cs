/*
 * Renders a documentation Document of a Project into a formatted string.
 */
namespace Morph.CSContracts.Documentation
{
    public interface IDocumentFormatProvider
    {
        string FormatDocument(Document doc, Project proj);
    }
}
