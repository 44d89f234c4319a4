using System.Xml.Linq;

namespace Morph.CSContracts.Queries
{
    /// <summary>
    /// A calculated field of a query model: a name (the column alias in the result) and the SQL
    /// expression text that computes it. The text is given SQL and is written into the query as is.
    /// </summary>
    public class SqlExpression : IXmlPersistable
    {
        public SqlExpression()
        {
        }

        public SqlExpression(string name, string expression)
        {
            Name = name;
            Expression = expression;
        }

        /// <summary>
        /// The alias of the calculated field; the key of the expression within the model.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The SQL text of the expression.
        /// </summary>
        public string Expression { get; set; } = string.Empty;

        /// <summary>
        /// A select item that outputs this expression, unsorted and not aggregated.
        /// </summary>
        public SqlSelectItem ToSelectItem()
        {
            return new SqlSelectItem(this, SqlSortOrder.None, SqlAggregationType.None);
        }

        public SqlExpression Clone()
        {
            return (SqlExpression)MemberwiseClone();
        }

        public void Read(XElement data)
        {
            Name = (string)data.Attribute("Name") ?? string.Empty;
            Expression = (string)data.Element("Expression") ?? string.Empty;
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("Name", Name ?? string.Empty),
                new XElement("Expression", Expression ?? string.Empty));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
