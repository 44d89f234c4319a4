using System.Collections.ObjectModel;

/// <summary>
/// The paragraphs of a TextDocument, in text order (a document keeps at least one).
/// </summary>
internal sealed class ArgumentList : Collection<Paragraph>
{
}
