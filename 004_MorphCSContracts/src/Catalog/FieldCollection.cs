/*
 * A persistable list of Field items saved under element name "Field", with lookup by name.
 */
namespace Morph.CSContracts.Catalog;

public class FieldCollection : XmlPersistableCollection<Field>
{
    public FieldCollection()
    {
    }

    public FieldCollection(IEnumerable<Field> fields)
    {
        AddRange(fields);
    }

    protected override string ElementName => "Field";

    public IEnumerable<string> FieldNames => this.Select(q => q.FieldName);

    /// <summary>
    /// Find the field with the same name.
    /// </summary>
    public Field? FindByName(string fieldName)
    {
        // Compares names with ==, so case counts. Two fields with the same name make
        // SingleOrDefault throw.
        return this.SingleOrDefault(q => q.FieldName == fieldName);
    }
}
