/*
 * Turns a SalesforceQuery definition into a SOQL-style SELECT text. FromQuery resolves the object
 * name, filter and row limit against the parameter collection, copies child selectors, and folds
 * dotted parent relationship paths into a tree of ParentSelector nodes. Build then walks those
 * selectors to emit the own fields, the flattened parent paths and one subquery per child,
 * followed by the optional WHERE, LIMIT and OFFSET clauses. PredictResultingColumnNames and
 * GetResultingColumnMetadata list the column names the result is expected to have, using the same
 * selectors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Actions.Salesforce;
using Morph.CSContracts.Parameters;
using MetaDataset = Morph.CSContracts.MetaDataset;

namespace Morph.DataDrivers.Salesforce;

public class SalesforceQueryBuilder
{
    private readonly string sourceObjectName;
    private string[] fieldList;
    /// <summary>
    /// Top-level parent selectors; each one may hold deeper parents, forming a tree keyed by
    /// relationship segment.
    /// </summary>
    private List<ParentSelector> parents = new List<ParentSelector>();
    private List<ChildSelector> children = new List<ChildSelector>();
    private string whereClause;
    /// <summary>
    /// Null means the clause is left out of the built text; FromQuery never sets offset.
    /// </summary>
    private int? limit;
    private int? offset;

    public SalesforceQueryBuilder(string sourceObjectName, string[] fields)
    {
        this.sourceObjectName = sourceObjectName;
        this.FieldList = fields;
    }

    public string SourceObjectName => this.sourceObjectName;

    public string[] FieldList
    {
        get
        {
            return this.fieldList;
        }
        set
        {
            this.fieldList = value;
        }
    }

    public List<ParentSelector> Parents
    {
        get
        {
            return this.parents;
        }
        set
        {
            this.parents = value;
        }
    }

    public List<ChildSelector> Children
    {
        get
        {
            return this.children;
        }
        set
        {
            this.children = value;
        }
    }

    public string WhereClause
    {
        get
        {
            return this.whereClause;
        }
        set
        {
            this.whereClause = value;
        }
    }

    public int? Limit
    {
        get
        {
            return this.limit;
        }
        set
        {
            this.limit = value;
        }
    }

    public int? Offset
    {
        get
        {
            return this.offset;
        }
        set
        {
            this.offset = value;
        }
    }
    
    /// <summary>
    /// Returns the same instance so the call can be chained before Build.
    /// </summary>
    public SalesforceQueryBuilder Where(string where)
    {
        WhereClause = where;
        return this;
    }

    public static SalesforceQueryBuilder FromQuery(SalesforceQuery source, ParameterCollection parameters,
        MetaDataset metaDataset)
    {
        // The filter text is only passed through InsertInText when UseFilter is set; otherwise the
        // where clause stays null and Build omits WHERE.
        var sqb = new SalesforceQueryBuilder(
            source.ObjectName.GetTextValue(parameters, metaDataset),
            source.FieldNames.ToArray())
        {
            WhereClause = source.UseFilter
                ? parameters.InsertInText(
                    source.Filter,
                    true) 
                : null
        };
        sqb.Limit = source.UseFirstObjects
            ? source.FirstObjects.GetIntValue(parameters, metaDataset)
            : null;

        foreach (var so in source.Children ?? new SalesforceObjectCollection())
        {
            sqb.Children.Add(new ChildSelector
            {
                ChildObjectName = so.ObjectName,
                RelationshipName = so.RelationshipName,
                FieldList = so.FieldNames.ToArray(),
            });
        }

        // Build the Parent tree
        var map = new Dictionary<string, ParentSelector>();
        // Each relationship path such as "Account.Owner" is split on dots. The first segment is
        // the map key for a root node, and each later segment is found or created beneath it.
        foreach (var source1 in source.Parents ?? new SalesforceObjectCollection())
        {
            var tree = source1.RelationshipName.Split('.');
            var name = tree[0];
            if(!map.TryGetValue(name, out var node))
            {
                // A root keeps the ObjectName of the first entry that created it; later entries
                // sharing that first segment reuse the node unchanged.
                node = new ParentSelector {Name = name, ParentObjectName = source1.ObjectName};
                map[name] = node;
            }

            var current = node;

            for(var i = 1; i < tree.Length; ++i)
            {
                var next = current.Parents.FirstOrDefault(a => a.Name == tree[i]);
                if(next == null)
                {
                    next = new ParentSelector();
                    // Every node created while walking one entry's path gets that entry's
                    // ObjectName, intermediate nodes included.
                    next.ParentObjectName = source1.ObjectName;
                    next.Name = tree[i];
                    // Parents is an array, so appending builds a new array with the node added at
                    // the end.
                    current.Parents = current.Parents.Concat(new[] { next }).ToArray();
                }
                current = next;
            }

            // Fields go only on the last node of the path and replace any fields set by an earlier
            // entry with the same path. For example, "Account.Owner" with fields [Name] later
            // flattens to "Account.Owner.Name".
            current.Fields = source1.FieldNames.ToArray();
        }

        sqb.Parents = map.Values.ToList();

        return sqb;
    }

    /// <summary>
    /// Lazily yields the own fields, then every flattened parent path, then, if requested, one
    /// subquery per child. Properties are read when enumeration runs, not when the method is
    /// called.
    /// </summary>
    public IEnumerable<string> FlattenFieldSpecifiers(bool includeChildren)
    {
        foreach(var f in FieldList)
        {
            yield return f;
        }

        foreach(var method in Parents.SelectMany(a => a.Flatten()))
        {
            yield return method.Item1;
        }

        if(!includeChildren)
            yield break;

        foreach(var child in Children)
        {
            // Child field names are prefixed with ChildObjectName and the subquery selects FROM
            // SourceObjectName.RelationshipName, wrapped between two strings looked up from
            // StringResolver.
            yield return $"{StringResolver.Lookup(-1523461167)}{string.Join(",\n", child.FieldList.Select(b => child.ChildObjectName + '.' + b))}\nFROM {SourceObjectName}.{child.RelationshipName}{StringResolver.Lookup(-1523337911)}";
        }
    }

    /// <summary>
    /// Fragments are joined with newlines. For example, fields [Id, Name] on Account with Limit 10
    /// give "SELECT \nId,\nName\nFROM Account\nLIMIT 10".
    /// </summary>
    public string Build() => string.Join("\n", BuildFragments());

    private IEnumerable<string> BuildFragments()
    {
        yield return "SELECT ";
        yield return string.Join(",\n", FlattenFieldSpecifiers(true));
        yield return $"FROM {SourceObjectName}";
        // A where clause that is empty or whitespace-only is treated as absent.
        if(!string.IsNullOrWhiteSpace(WhereClause))
        {
            yield return $"WHERE {WhereClause}";
        }
        if(Limit != null)
        {
            yield return $"LIMIT {Limit.Value}";
        }
        if(Offset != null)
        {
            yield return $"OFFSET {Offset.Value}";
        }
    }

    public class ChildSelector
    {
        private string childObjectName;
        private string relationshipName;
        private string[] fieldList = Array.Empty<string>();

        public string ChildObjectName
        {
            get
            {
                return this.childObjectName;
            }
            set
            {
                this.childObjectName = value;
            }
        }

        public string RelationshipName
        {
            get
            {
                return this.relationshipName;
            }
            set
            {
                this.relationshipName = value;
            }
        }

        public string[] FieldList
        {
            get
            {
                return this.fieldList;
            }
            set
            {
                this.fieldList = value;
            }
        }
    }

    /// <summary>
    /// Yields the own fields, then the metadata columns. Child columns come before parent columns
    /// here, which is the reverse of the order used in the SELECT list.
    /// </summary>
    public IEnumerable<string> PredictResultingColumnNames()
    {
        foreach(var f in FieldList)
        {
            yield return f;
        }

        foreach(var column in GetResultingColumnMetadata())
        {
            yield return column.Item1;
        }
    }

    public IEnumerable<(string, string)> GetResultingColumnMetadata()
    {
        // Child columns are named RelationshipName.field, not with the ChildObjectName prefix used
        // in the subquery text; the second item is the child object name.
        foreach(var column in Children.SelectMany(a => a.FieldList.Select(b => (a.RelationshipName + '.' + b, a.ChildObjectName))))
        {
            yield return column;
        }

        foreach(var column in Parents.SelectMany(a => a.Flatten()))
        {
            yield return column;
        }
    }

    public class ParentSelector
    {
        private string name;
        private string parentObjectName;
        private string[] fields = Array.Empty<string>();
        private ParentSelector[] parents = Array.Empty<ParentSelector>();

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public string[] Fields
        {
            get
            {
                return this.fields;
            }
            set
            {
                this.fields = value;
            }
        }

        public ParentSelector[] Parents
        {
            get
            {
                return this.parents;
            }
            set
            {
                this.parents = value;
            }
        }

        public string ParentObjectName
        {
            get
            {
                return this.parentObjectName;
            }
            set
            {
                this.parentObjectName = value;
            }
        }

        /// <summary>
        /// Depth-first flattening that yields this node's fields first and then each nested path,
        /// prefixed with this node's Name. The second item is the ParentObjectName of the node that
        /// owns the field, so "A" with a nested "B" holding "Id" yields ("A.B.Id", B's object
        /// name).
        /// </summary>
        public IEnumerable<(string, string)> Flatten()
        {
            foreach (var str in Fields)
            {
                yield return (Name + '.' + str, ParentObjectName);
            }

            foreach (var method in Parents)
            {
                foreach (var method1 in method.Flatten())
                {
                    yield return (Name + '.' + method1.Item1, method1.Item2);
                }
            }
        }
    }
}
