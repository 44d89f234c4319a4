using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Queries
{
    /// <summary>
    /// The calculated fields of a query model, keyed by name.
    /// </summary>
    public class SqlExpressionCollection : Collection<SqlExpression>
    {
        public SqlExpressionCollection()
        {
        }

        public SqlExpressionCollection(IEnumerable<SqlExpression> expressions)
        {
            foreach (var expression in expressions)
                Add(expression);
        }

        /// <summary>
        /// The expression of that name, or null.
        /// </summary>
        public SqlExpression FindByKey(string name)
        {
            return this.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.Ordinal));
        }

        /// <summary>
        /// Gives the expression of oldName the name newName (the query expression dialog renames an edited
        /// expression); nothing happens when there is none of that name.
        /// </summary>
        public void Rename(string oldName, string newName)
        {
            var expression = FindByKey(oldName);
            if (expression != null)
                expression.Name = newName;
        }

        /// <summary>
        /// A copy holding copies of the expressions.
        /// </summary>
        public SqlExpressionCollection Clone()
        {
            return new SqlExpressionCollection(this.Select(e => e.Clone()));
        }

        public void Read(XElement data)
        {
            Clear();
            if (data == null)
                return;
            foreach (var element in data.Elements("Expression"))
            {
                var expression = new SqlExpression();
                expression.Read(element);
                Add(expression);
            }
        }

        public XElement Save(string name)
        {
            return new XElement(name, this.Select(e => e.Save("Expression")));
        }
    }
}
