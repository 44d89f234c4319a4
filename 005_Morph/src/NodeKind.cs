/// <summary>
/// The kind of a node of an XML structure: the structure analysis (JsonSplit) marks a path as an array,
/// a root (table) or an attribute, and the schema tree and the parser read the same values as a
/// repeating element, a single element or text. Default is a node no kind was set for.
/// </summary>
internal enum NodeKind
{
    Default,
    ElementSingle,
    ElementArray,
    Attribute,
    Text,
    Excluded,
    Root = ElementSingle,
    Array = ElementArray,
}
