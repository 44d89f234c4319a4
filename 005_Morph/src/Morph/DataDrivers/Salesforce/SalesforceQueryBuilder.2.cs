using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Salesforce
{
    /// <summary>
    /// Utility class for building SOQL queries.
    /// </summary>
    public class SalesforceQueryBuilder
    {
        /// <summary>
        /// Represents a parent field to be retrieved by a Salesforce query.
        /// A parent is the 1:1 or N:1 joined table.
        /// </summary>
        public class ParentSelector
        {
            /// <summary>
            /// The name of the parent object to query from.
            /// </summary>
            public string ParentObjectName { get; set; }

            /// <summary>
            /// The name of the parent record to query from. By default it's the same as the object name.
            /// </summary>
            public string Name { get => _name ?? ParentObjectName; set => _name = value; }

            private string _name;

            /// <summary>
            /// The list of field names to query for.
            /// </summary>
            public string[] Fields { get; set; } = Array.Empty<string>();

            /// <summary>
            /// The parent subqueries to extract.
            /// </summary>
            public ParentSelector[] Parents { get; set; } = Array.Empty<ParentSelector>();

            /// <summary>
            /// Flattens this parents so that it is just a list of field names with no sub matching parents.
            /// </summary>
            /// <returns>An <see cref="IEnumerable{T}"/> of field specifiers that are the fields of this parent and parents's parents.</returns>
            public IEnumerable<(string fieldName, string parentName)> Flatten()
            {
                // Each own field is prefixed with this selector's Name and paired with
                // ParentObjectName. For example, Name "Account" with Fields ["Name"] yields
                // ("Account.Name", ParentObjectName).
                foreach (var fieldName in Fields)
                    yield return ($"{Name}.{fieldName}", ParentObjectName);

                foreach (var parent in Parents)
                {
                    // A nested parent's paths already carry its own Name, so they get this Name
                    // prefixed in front and keep the nested parent's object name. For example,
                    // "Calling__r" over "Lead__r" with "LastName" gives
                    // "Calling__r.Lead__r.LastName".
                    foreach (var (fieldName, parentName) in parent.Flatten())
                        yield return ($"{Name}.{fieldName}", parentName);
                }
            }
        }

        /// <summary>
        /// Represents a child subquery to be retrieved by a Salesforce query.
        /// A child is a 1:M joined table.
        /// </summary>
        public class ChildSelector
        {
            /// <summary>
            /// The name of the relationship between the parent and this child.
            /// </summary>
            public string RelationshipName { get; set; }

            /// <summary>
            /// The list of field names to query for.
            /// </summary>
            public string[] FieldList { get; set; } = Array.Empty<string>();
        }

        /// <summary>
        /// Gets or sets the name of the source object from which this query will extract its rows.
        /// </summary>
        public string SourceObjectName { get; set; }

        /// <summary>
        /// Gets the parent subqueries to extract.
        /// </summary>
#pragma warning disable CA2227 // Collection properties should be read only
        public List<ParentSelector> Parents { get; set; } = new();
#pragma warning restore CA2227 // Collection properties should be read only

        /// <summary>
        /// Gets the child subqueries to extract.
        /// </summary>
#pragma warning disable CA2227 // Collection properties should be read only
        public List<ChildSelector> Children { get; set; } = new();
#pragma warning restore CA2227 // Collection properties should be read only

        /// <summary>
        /// Gets or sets the list of fields to be retrieved by this query.
        /// </summary>
        public string[] FieldList { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Gets or sets the limit of the number of rows to be returned by this query.
        /// Can be null if there's no limit.
        /// </summary>
        public int? Limit { get; set; } = null;

        /// <summary>
        /// Gets or sets the offset to start fetching rows from.
        /// Can be null if there's no offset.
        /// </summary>
        public int? Offset { get; set; }

        /// <summary>
        /// Gets or sets WHERE clause of this query. Can be null.
        /// The raw SOQL is expected.
        /// </summary>
        public string WhereClause { get; set; } = null;

        /// <summary>
        /// Flattens field specifiers so that it returns a flat list of field specifiers.
        /// E.g: IF(Calling__r.Lead__r.LastName =null, '', TRIM(Calling__r.Lead__r.LastName)).
        /// This is needed as the Salesforce API does not support extracting nested data with no relationship to the parent.
        /// This function extracts sub parent relationships as only returns fields from the main parent.
        /// </summary>
        /// <param name="extractChildren">Whether to extrac all children as well or leave it out.</param>
        /// <returns>A flat list of field specifiers.</returns>
        public IEnumerable<string> FlattenFieldSpecifiers(bool extractChildren)
        {
            // The order is the source object's own fields, then the dotted parent paths, then one
            // subquery per child.
            foreach (var field in FieldList)
                yield return field;

            foreach (var (fieldName, _) in Parents.SelectMany(p => p.Flatten()))
                yield return fieldName;

            if (extractChildren)
            {
                foreach (var child in Children)
                {
                    var fieldsSoql = string.Join(", ", child.FieldList.Select(f => $"{f}"));
                    // The relationship is qualified by SourceObjectName. For example, FieldList
                    // ["Id", "Name"] on relationship "Contacts" of "Account" gives "(SELECT Id,
                    // Name FROM Account.Contacts)".
                    yield return $"(SELECT {fieldsSoql} FROM {SourceObjectName}.{child.RelationshipName})";
                }
            }
        }

        /// <summary>
        /// Gets the names of the columns resulting from this query: the fields of the source object
        /// followed by the columns of its children and parents.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}"/> of column names.</returns>
        public IEnumerable<string> GetResultingColumnNames()
        {
            // The order is the source fields, then each child's fields, then the flattened parent
            // paths.
            foreach (var field in FieldList)
                yield return field;

            foreach (var (propertyName, _) in GetResultingColumnMetadata())
                yield return propertyName;
        }

        /// <summary>
        /// Flattens this query into an enumerable of column names and their parent objects.
        /// Column names with parent's are represented as subqueries.
        /// The property names will already be stripped of their namespaces.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}"/> of tuples, where the first element
        /// is the column name and the second is the parent name.</returns>
        public IEnumerable<(string propertyName, string parentName)> GetResultingColumnMetadata()
        {
            // Each child field is yielded bare, once per field rather than once per subquery, and
            // is paired with its relationship name.
            foreach (var child in Children.SelectMany(c => c.FieldList.Select(f => (f, c.RelationshipName))))
                yield return child;

            // Parent entries are the full dotted paths, paired with the object name of the parent
            // that owns the field.
            foreach (var parent in Parents.SelectMany(p => p.Flatten()))
                yield return parent;
        }

        /// <summary>
        /// Yields the clauses of the SOQL query in the order they are to be composed.
        /// </summary>
        /// <returns>The clauses of the query.</returns>
        private IEnumerable<string> GetQueryClauses()
        {
            // Each clause carries its own leading space because Compose concatenates them with no
            // separator. For example, FieldList ["Id"] on "Account" with Limit 10 gives "SELECT Id
            // FROM Account LIMIT 10".
            yield return "SELECT ";
            yield return string.Join(", ", FlattenFieldSpecifiers(true));
            yield return " FROM " + SourceObjectName;

            // A null, empty or whitespace-only WhereClause is left out entirely. Otherwise the
            // text is inserted as given.
            if (!string.IsNullOrWhiteSpace(WhereClause))
            {
                yield return " WHERE " + WhereClause;
            }

            // Only null omits the clause, so a Limit of 0 is still written. The WHERE, LIMIT,
            // OFFSET order follows SOQL grammar.
            if (Limit.HasValue)
            {
                yield return string.Format(" LIMIT {0}", Limit.Value);
            }

            if (Offset.HasValue)
            {
                yield return string.Format(" OFFSET {0}", Offset.Value);
            }
        }

        /// <summary>
        /// Composes a SOQL query unambiguously over all made changes. This is to be passed onto the Salesforce API.
        /// </summary>
        /// <returns>The composed QSOQL</returns>
        public string Compose()
        {
            return string.Concat(GetQueryClauses());
        }
    }
}
