/*
 * Loads an XML file and edits two lists inside it. One is a counts vector of label and count pairs
 * holding one group or two; the other is a names vector that lists the first group's names
 * followed by the second group's. The constructor finds the elements and caches the count
 * elements, then Validate decides once whether the layout is usable. Every editing method checks
 * that result and throws when it is false. Edits change only the in-memory document until Save
 * writes it back to the same path, which the AndSave variants do right after editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Edits a document holding a vector of counts and a vector of names, keeping both
/// vectors and their size attributes consistent.
/// </summary>
internal sealed class XmlDocumentEditor
{
    private string path;
    private XDocument document;
    private XNamespace rootNamespace;
    private XNamespace valueNamespace;
    private XElement countsElement;
    private XElement namesElement;
    /// <summary>
    /// These are cached only when the counts element holds exactly one or two count elements; any
    /// other number leaves both null, which makes Validate fail.
    /// </summary>
    private XElement firstCount;
    private XElement secondCount;
    private bool isValid;

    private XmlDocumentEditor(string path, XDocument document)
    {
        if (path == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523383869));
        if (document == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523383882));

        this.path = path;
        this.document = document;
        rootNamespace = document.Root.Name.Namespace;
        valueNamespace = document.Root.GetNamespaceOfPrefix(StringResolver.Lookup(-1523383891));
        countsElement = document.Root.Element(rootNamespace + StringResolver.Lookup(-1523383902));
        namesElement = document.Root.Element(rootNamespace + StringResolver.Lookup(-1523383919));
        firstCount = null;
        secondCount = null;

        if (countsElement != null)
        {
            List<XElement> counts = countsElement.Descendants(valueNamespace + StringResolver.Lookup(-1523383939)).ToList();
            if (counts.Count == 1)
            {
                firstCount = counts[0];
            }
            else if (counts.Count == 2)
            {
                firstCount = counts[0];
                secondCount = counts[1];
            }
        }

        SetValid(Validate());
    }

    public bool IsValid()
    {
        return isValid;
    }

    private void SetValid(bool value)
    {
        isValid = value;
    }

    public static XmlDocumentEditor OpenIfValid(TableManager manager)
    {
        if (manager == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523383950));

        // OpenFromPackage does not check that the source exists, so XDocument.Load errors
        // propagate from it. This method instead returns null for a missing file or an unusable
        // layout.
        if (!manager.SourceFileExists())
            return null;

        XmlDocumentEditor editor = OpenFromPackage(manager);
        if (!editor.IsValid())
            return null;

        return editor;
    }

    public static XmlDocumentEditor OpenFromPackage(TableManager manager)
    {
        if (manager == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523383959));

        return OpenFile(manager.Source.GetPath());
    }

    public static XmlDocumentEditor OpenFile(string path)
    {
        if (path == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523383972));

        return new XmlDocumentEditor(path, XDocument.Load(path));
    }

    private bool Validate()
    {
        if (countsElement == null)
            return false;
        if (namesElement == null)
            return false;

        IEnumerable<XElement> vectors = countsElement.Elements(valueNamespace + StringResolver.Lookup(-1523383981));
        if (vectors.Count() != 1)
            return false;

        XElement vector = vectors.First();
        List<XElement> variants = vector.Elements(valueNamespace + StringResolver.Lookup(-1523383996)).ToList();
        // Two entries mean one label and count pair, four mean two pairs, and the size attribute
        // must state that same number as text.
        if (variants.Count != 2 && variants.Count != 4)
            return false;

        XAttribute vectorSize = vector.Attribute(StringResolver.Lookup(-1523384010));
        if (vectorSize == null || variants.Count.ToString() != vectorSize.Value)
            return false;

        if (variants[0].Element(valueNamespace + StringResolver.Lookup(-1523384019)) == null)
            return false;

        XElement first = variants[1].Element(valueNamespace + StringResolver.Lookup(-1523383939));
        // The != here compares references, so the count in the second entry must be the very
        // element the constructor cached.
        if (first == null || first != firstCount)
            return false;

        int firstValue = 0;
        if (!int.TryParse(first.Value, out firstValue))
            return false;

        int secondValue = 0;
        if (variants.Count == 4)
        {
            if (variants[2].Element(valueNamespace + StringResolver.Lookup(-1523384019)) == null)
                return false;

            XElement second = variants[3].Element(valueNamespace + StringResolver.Lookup(-1523383939));
            if (second == null || second != secondCount)
                return false;

            if (!int.TryParse(second.Value, out secondValue))
                return false;
        }

        XElement namesVector = namesElement.Element(valueNamespace + StringResolver.Lookup(-1523383981));
        if (namesVector == null)
            return false;

        List<XElement> names = namesVector.Elements(valueNamespace + StringResolver.Lookup(-1523384019)).ToList();
        if (names.Count < 1)
            return false;
        // For example, counts of 3 and 2 need at least 5 names. A names vector with a size
        // attribute of 5 and exactly five name children passes; an extra child of another kind
        // fails the next check.
        if (names.Count < firstValue + secondValue)
            return false;
        if (names.Count != namesVector.Elements().Count())
            return false;

        XAttribute namesSize = namesVector.Attribute(StringResolver.Lookup(-1523384010));
        if (namesSize == null || names.Count.ToString() != namesSize.Value)
            return false;

        return true;
    }

    public void Save()
    {
        XmlHelpers.SaveXml(path, document);
    }

    private void EnsureValid(string operation)
    {
        // The operation text passed in forms the start of the exception message.
        if (!IsValid())
            throw new InvalidOperationException(operation + StringResolver.Lookup(-1523384031));
    }

    public void SetBodyText(string text)
    {
        if (text == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523384124));

        EnsureValid(StringResolver.Lookup(-1523384133));
        // Only the first name element anywhere under the names element is replaced; the counts and
        // sizes stay unchanged.
        namesElement.Descendants(valueNamespace + StringResolver.Lookup(-1523384019)).First().Value = text;
    }

    public void SetBodyTextAndSave(string text)
    {
        SetBodyText(text);
        Save();
    }

    public void AppendItem(string item)
    {
        if (item == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523384151));

        EnsureValid(StringResolver.Lookup(-1523384133));

        int count = int.Parse(firstCount.Value);
        firstCount.Value = (count + 1).ToString();

        // The new name goes right after the last name of the first group. With a count of 3 and
        // names a, b, c, x, y, it lands after c and the count becomes 4. With a count of 0, Take
        // yields nothing and Last throws InvalidOperationException.
        namesElement.Descendants(valueNamespace + StringResolver.Lookup(-1523384019))
            .Take(count)
            .Last()
            .AddAfterSelf(new XElement(valueNamespace + StringResolver.Lookup(-1523384019), item));

        IncrementNamesSize();
    }

    public void AppendItemAndSave(string item)
    {
        AppendItem(item);
        Save();
    }

    private void AddSecondGroup(int count)
    {
        if (secondCount != null)
            throw new InvalidOperationException(StringResolver.Lookup(-1523384164));

        // A second group is a label entry followed by a counter entry, both appended to the counts
        // vector. Caching countElement lets later AppendRecord calls increment it directly.
        var label = new XElement(valueNamespace + StringResolver.Lookup(-1523383996),
            new XElement(valueNamespace + StringResolver.Lookup(-1523384019), StringResolver.Lookup(-1523384257)));
        var countElement = new XElement(valueNamespace + StringResolver.Lookup(-1523383939), count.ToString());
        var counter = new XElement(valueNamespace + StringResolver.Lookup(-1523383996), countElement);

        countsElement.Element(valueNamespace + StringResolver.Lookup(-1523383981)).Add(label, counter);
        secondCount = countElement;

        // Two entries were added, so the size grows by 2, for example from 2 to 4, matching what
        // Validate expects.
        IncrementCountsSize();
    }

    public void AppendRecord(NamedDatasetDefinition definition)
    {
        if (definition == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523384278));

        EnsureValid(StringResolver.Lookup(-1523384287));

        if (secondCount == null)
        {
            AddSecondGroup(1);
        }
        else
        {
            int count = int.Parse(secondCount.Value);
            secondCount.Value = (count + 1).ToString();
        }

        // Record names go at the end of the names vector, after every existing name, which keeps
        // them in the second group's range.
        namesElement.Element(valueNamespace + StringResolver.Lookup(-1523383981))
            .Add(new XElement(valueNamespace + StringResolver.Lookup(-1523384019), definition.GetName()));

        IncrementNamesSize();
    }

    public void AppendRecordAndSave(NamedDatasetDefinition definition)
    {
        AppendRecord(definition);
        Save();
    }

    private void IncrementCountsSize()
    {
        XAttribute size = countsElement.Element(valueNamespace + StringResolver.Lookup(-1523383981))
            .Attribute(StringResolver.Lookup(-1523384010));
        int value = int.Parse(size.Value);
        size.Value = (value + 2).ToString();
    }

    private void IncrementNamesSize()
    {
        XAttribute size = namesElement.Element(valueNamespace + StringResolver.Lookup(-1523383981))
            .Attribute(StringResolver.Lookup(-1523384010));
        int value = int.Parse(size.Value);
        // Each added name is one more entry, so the size rises by 1 to stay equal to the number of
        // name children.
        size.Value = (value + 1).ToString();
    }
}
