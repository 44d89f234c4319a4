using System.Xml;
using System.Xml.Linq;
using Morph.DataDrivers;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Common.ProtoDataset;

/// <summary>
/// Static helpers that build one string from the text children of a spreadsheet XML element, either
/// from a loaded XElement or by streaming with an XmlReader.
/// </summary>
internal static class XmlTextReader
{
	/// <summary>
	/// Concatenates the values of the text descendants of the provided XElement,
	/// skipping those whose parent is the excluded element.
	/// </summary>
	public static string ConcatDescendantValues(XElement element, XNamespace resolvedPrefix)
	{
		var value = string.Empty;

		// if a given element does not have child elements, the descendants will be empty
		foreach (var descendent in element.Descendants(resolvedPrefix + XmlConstants.Element_Text))
		{
			// Text nodes directly under the excluded element are left out, so their text never
			// appears in the result; an element with no matching descendants yields an empty
			// string.
			if (descendent.Parent.Name.LocalName != XmlConstants.Element_Root)
			{
				value += descendent.Value;
			}
		}

		return value;
	}

	/// <summary>
	/// Concatenates text contents of this node and all its text elements.
	/// </summary>
	/// <exception cref="ImportException"></exception>
	public static string ReadElementText(XmlReader reader)
	{
		// have to check to make sure we're at an element
		if (!XmlReaderExtensions.IsSpecialElement(reader))
		{
			throw new ImportException(reader, XmlConstants.Function_ConcatenateValues, XmlConstants.Error_Reader_NotAtElement);
		}

		var value = string.Empty;

		var localname = reader.LocalName;
		// store so we don't have to evaluate every call in loop
		var myDepth = reader.Depth;

		// The reader must move off the start element before the loop, otherwise the end-element
		// check would compare against the element being read.
		if (!XmlReaderExtensions.TryMoveToNextElement(reader))
		{
			throw new ImportException(reader, XmlConstants.Function_ConcatenateValues, XmlConstants.Error_EmptyDocument);
		}

		while (!XmlReaderExtensions.IsEndElementNamed(reader, localname) && XmlReaderExtensions.MoveToNextSibling(reader))
		{
			// Only direct children are handled here; each case below consumes its whole child, so
			// after a step the reader should sit back at this depth.
			if (myDepth + 1 != reader.Depth)
			{
				throw new ImportException(reader, XmlConstants.Function_ConcatenateValues, $"The depth is wrong for some reason, somewhere We wanted {myDepth + 1} but got a different depth");
			}
			switch (reader.LocalName)
			{
				case XmlConstants.Element_Text:
					value += reader.ReadElementContentAsString();
					break;
				case XmlConstants.Element_Date:
					// A date child contributes only the first text element inside it;
					// ReadEndElement then expects the reader at the date's end tag.
					if (reader.ReadToDescendant(XmlConstants.Element_Text, reader.NamespaceURI))
					{
						value += reader.ReadElementContentAsString();
					}
					reader.ReadEndElement();
					break;
				case XmlConstants.Element_Root:
				case XmlConstants.Element_WhiteSpace:
				// Root, whitespace and unknown children are skipped whole, so their text is never
				// added.
				default:
					reader.Skip();
					break;
			}
		}

		// Leaving the loop because no sibling was found, rather than at the closing tag, means the
		// element ended unexpectedly.
		if (!XmlReaderExtensions.IsEndElementNamed(reader, localname))
		{
			throw new ImportException(reader, XmlConstants.Function_ConcatenateValues, XmlConstants.Error_WasNotOnStartElement);
		}
		// move out of root node now that we're done with the root node
		reader.ReadEndElement();
		return value;
	}
}
