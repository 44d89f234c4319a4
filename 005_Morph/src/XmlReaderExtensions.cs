//
// Сводка:
//     Методы-расширения для System.Xml.XmlReader.
internal static class XmlReaderExtensions
{
    /// <summary>
    /// Builds a one-line description of the current node's type, qualified name and depth for use
    /// in messages.
    /// </summary>
    public static string DescribeNode(this System.Xml.XmlReader reader)
    {
        return $"NodeType: '{reader.NodeType}', Name: '{GetQualifiedName(reader)}', Depth: '{reader.Depth}";
    }

    /// <summary>
    /// With a prefix, joins the prefix and the local name, so &lt;x:row&gt; gives x:row; without
    /// one, it returns Name.
    /// </summary>
    public static string GetQualifiedName(this System.Xml.XmlReader reader)
    {
        if (!string.IsNullOrEmpty(reader.Prefix))
        {
            return reader.Prefix + ":" + reader.LocalName;
        }

        return reader.Name;
    }

    public static bool IsElement(this System.Xml.XmlReader reader)
    {
        //текущим является элемент "<x>"
        return reader.NodeType == System.Xml.XmlNodeType.Element;
    }

    public static bool IsElementNamed(this System.Xml.XmlReader reader, string localName)
    {
        //текущим является элемент "<x>"
        return reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName == localName;
    }

    /// <summary>
    /// Matches on the local name alone, ignoring any prefix, using Array.IndexOf's equality on the
    /// given array.
    /// </summary>
    public static bool IsElementNamedAny(this System.Xml.XmlReader reader, string[] localNames)
    {
        //текущим является элемент "<x>"
        return reader.NodeType == System.Xml.XmlNodeType.Element && System.Array.IndexOf(localNames, reader.LocalName) >= 0;
    }

    public static bool IsSpecialElement(this System.Xml.XmlReader reader)
    {
        // таблица со стилями ячеек
        string text = reader.LocalName;
        // Checking the node type keeps end tags such as </xf> from matching, even though they
        // share the local name.
        return reader.NodeType == System.Xml.XmlNodeType.Element && (text == "xf" || text == "cellXfs" || text == "cellStyleXfs");
    }

    public static bool IsEndElementNamed(this System.Xml.XmlReader reader, string localName)
    {
        //текущим является закрывающий тег "</x>"
        return reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.LocalName == localName;
    }

    public static bool IsWhitespace(this System.Xml.XmlReader reader)
    {
        return reader.NodeType == System.Xml.XmlNodeType.Whitespace;
    }

    /// <summary>
    /// Reads once before the first test, so the starting node is never checked; on success the
    /// reader rests on the accepted node, and false means the document ran out.
    /// </summary>
    public static bool ReadUntil(this System.Xml.XmlReader reader, System.Func<System.Xml.XmlReader, bool> predicate)
    {
        while (true)
        {
            if (!reader.Read())
            {
                break;
            }

            if (predicate(reader))
            {
                return true;
            }
        }

        return false;
    }

    //
    // Сводка:
    //     Переходит к следующему дочернему элементу текущего элемента.
    public static bool TryMoveToNextElement(this System.Xml.XmlReader reader)
    {
        // On an element, children sit at depth + 1, and the loop stops at the element's own end
        // tag, where the depth is no longer greater, so the first element found is a direct child.
        int depth = reader.Depth;
        if (reader.NodeType != System.Xml.XmlNodeType.Element)
        {
            // Off an element, the call is allowed only before the first Read; the depth there is
            // 0, and lowering it to -1 lets the loop accept the root element at depth 0.
            if (reader.ReadState != System.Xml.ReadState.Initial)
            {
                throw new ImportException(reader, "Обращение к DocumentXmlReader, когда тот не находится в состоянии анализа элемента, помеченного, как 'empty'.", "Мкм. RU: «AppContext.ThrowException(ExceptionArgument.currentElement, ExceptionResource.InvalidOperation_DocumentXmlReaderIsNotInElementState)»");
            }

            depth -= 1;
        }
        else if (reader.IsEmptyElement)
        {
            return false;
        }

        while (reader.Read() && reader.Depth > depth)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                return true;
            }
        }

        return false;
    }

    //
    // Сводка:
    //     Пропускает текущий элемент и переходит к следующему элементу того же уровня.
    //
    // Возвращает:
    //     true, если найден следующий элемент того же уровня; false, если достигнут
    //     конец родительского элемента или конец xml-документа.
    public static bool SkipToNextSibling(this System.Xml.XmlReader reader)
    {
        int depth = reader.Depth;
        // An attribute node sits one level below its owner element, so the depth is lowered to
        // match the element after moving back to it.
        if (reader.NodeType == System.Xml.XmlNodeType.Attribute)
        {
            reader.MoveToElement();
            depth--;
        }

        if (reader.NodeType == System.Xml.XmlNodeType.Element)
        {
            // Skip leaves the reader on the first node after the current element's end tag, so the
            // loop below starts there.
            reader.Skip();
        }

        do
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                if (reader.Depth == depth) { return true; }
                // In a do-while, continue jumps to the Read in the condition, so deeper elements
                // are passed over node by node.
                continue;
            }
            if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
            {
                // An end tag above the starting depth means the parent has closed, so there are no
                // more siblings.
                if (reader.Depth < depth)
                {
                    return false;
                }
            }
        } while (reader.Read());
        return false;
    }

    //
    // Сводка:
    //     Переходит к ближайшему элементу текущего уровня, начиная с текущего узла.
    //
    // Возвращает:
    //     true, если элемент найден; false, если достигнут конец родительского
    //     элемента или конец xml-документа.
    public static bool MoveToNextSibling(this System.Xml.XmlReader reader)
    {
        // Works like SkipToNextSibling without the Skip, so when the reader already sits on an
        // element it returns true at once without moving; from whitespace before <c> at the same
        // depth, it reads forward to <c>.
        int depth = reader.Depth;
        if (reader.NodeType == System.Xml.XmlNodeType.Attribute)
        {
            reader.MoveToElement();
            depth--;
        }

        do
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                if (reader.Depth == depth) { return true; }
                continue;
            }
            if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
            {
                if (reader.Depth < depth) { return false; }
            }
        } while (reader.Read());
        return false;
    }
}
