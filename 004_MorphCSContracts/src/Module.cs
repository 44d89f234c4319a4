using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;

namespace Morph.CSContracts
{
    /// <summary>
    /// A module of a project: its parameters and its groups of tables. The result table, when set, is the table
    /// whose output a call of the module returns. Saved as an element with the attributes Name, Note, AutoRun,
    /// CallersRequireRecalculation and ResultTable (the result table's name) and the children Parameters,
    /// Groups and Report (the module's PDF report; a module saved without it reads with an empty report).
    /// </summary>
    public class Module : IXmlPersistable
    {
        public const string DefaultGroupName = "Group";

        private string name = string.Empty;
        private string note = string.Empty;
        private ParameterCollection parameters = new ParameterCollection();

        public Module() : this(string.Empty)
        {
        }

        public Module(string name)
        {
            Name = name;
            Groups = new GroupCollection(this);
            Report = new Report(this);
            ResultTable = FSharpOption<Table>.None;
            RunErrors = Array.Empty<Error>();
            RunWarnings = Array.Empty<Warning>();
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? string.Empty; }
        }

        public string DisplayName => Name;

        /// <summary>
        /// The kind of model object a module is, as the chart properties panel names it in its message for a module
        /// with no tables.
        /// </summary>
        public string TypeName => "module";

        public string Note
        {
            get { return note; }
            set { note = value ?? string.Empty; }
        }

        /// <summary>
        /// The project the module belongs to; set when the module is added to a project's modules.
        /// </summary>
        public Project Project { get; set; }

        public ParameterCollection Parameters
        {
            get { return parameters; }
            set { parameters = value ?? new ParameterCollection(); }
        }

        public GroupCollection Groups { get; set; }

        /// <summary>
        /// The module's PDF report: its pages and the tables, texts and titles on them.
        /// </summary>
        public Report Report { get; private set; }

        /// <summary>
        /// The tables of all groups, group by group, keyed by name (names are unique in a module); the collection
        /// leaves each table in its group.
        /// </summary>
        public TableCollection Tables => new TableCollection(null, Groups.SelectMany(g => g.Tables));

        /// <summary>
        /// The group whose tab the work area shows; set as the user selects a tab.
        /// </summary>
        public Group SelectedGroup { get; set; }

        /// <summary>
        /// Whether every action of every table is calculated (true for a module without actions).
        /// </summary>
        public bool AllActionsCalculated => Tables.All(t => t.AllActionsCalculated);

        /// <summary>
        /// A table name not used in the module: with startWith1 the base name numbered from 1 ("Table 1",
        /// "Table 2" ...), else the base name itself when free, numbered from 2 when not.
        /// </summary>
        public string GetNewTableName(string baseName, bool startWith1)
        {
            TableCollection tables = Tables;
            if (!startWith1)
            {
                return ContractsUtil.GetUniqueName(baseName, tables.Names, false);
            }

            int number = 1;
            while (tables.KeyExists(baseName + " " + number))
            {
                number++;
            }
            return baseName + " " + number;
        }

        public IEnumerable<ModelObject> ModelObjects => Tables;

        public List<ActionBase> Actions => Tables.SelectMany(t => t.Actions).ToList();

        /// <summary>
        /// The table whose output a call of the module returns; None when the module returns no table.
        /// </summary>
        public FSharpOption<Table> ResultTable { get; set; }

        public string ResultTableName => ResultTable?.Value?.Name ?? string.Empty;

        /// <summary>
        /// Whether the module's actions are calculated as soon as the project is opened.
        /// </summary>
        public bool AutoRun { get; set; }

        /// <summary>
        /// Whether a module calling this one must recalculate when this module changes.
        /// </summary>
        public bool CallersRequireRecalculation { get; set; }

        /// <summary>
        /// Errors and warnings of the last run that belong to the module rather than to one action.
        /// </summary>
        public Error[] RunErrors { get; set; }

        public Warning[] RunWarnings { get; set; }

        public bool IsResultTable(Table table)
        {
            return table != null && ResultTable != null && ReferenceEquals(ResultTable.Value, table);
        }

        /// <summary>
        /// The table of the given name in any group, or null.
        /// </summary>
        public Table FindTableByName(string tableName)
        {
            if (tableName == null)
            {
                return null;
            }

            foreach (Group group in Groups)
            {
                Table table = group.Tables.FindByKey(tableName);
                if (table != null)
                {
                    return table;
                }
            }
            return null;
        }

        /// <summary>
        /// A group name not used in the module: "Group 1", "Group 2", ...
        /// </summary>
        public string GetNewGroupName()
        {
            int number = 1;
            while (Groups.KeyExists(DefaultGroupName + " " + number))
            {
                number++;
            }
            return DefaultGroupName + " " + number;
        }

        /// <summary>
        /// Resolves what refers to other tables by name, once all tables are read.
        /// </summary>
        public void ReadReferences()
        {
            Groups.ReadReferences();
            Report.ReadReferences();
        }

        public void Read(XElement data)
        {
            Name = (string)data.Attribute("Name") ?? string.Empty;
            Note = (string)data.Attribute("Note") ?? string.Empty;
            AutoRun = (bool?)data.Attribute("AutoRun") ?? false;
            CallersRequireRecalculation = (bool?)data.Attribute("CallersRequireRecalculation") ?? false;

            Parameters = new ParameterCollection();
            Parameters.Read(data.Element("Parameters"));

            Groups.Clear();
            XElement groups = data.Element("Groups");
            if (groups != null)
            {
                Groups.Read(groups);
            }

            Report = new Report(this);
            XElement report = data.Element("Report");
            if (report != null)
            {
                Report.Read(report);
            }

            string resultTableName = (string)data.Attribute("ResultTable");
            Table resultTable = string.IsNullOrEmpty(resultTableName) ? null : FindTableByName(resultTableName);
            ResultTable = resultTable == null ? FSharpOption<Table>.None : FSharpOption<Table>.Some(resultTable);
        }

        public XElement Save(string name)
        {
            // The module bar copies and clones a module under its schema's URI (ModuleBarControl.CopyModule),
            // which is no XML name: the element is then a Module in that namespace.
            XName elementName = Uri.IsWellFormedUriString(name, UriKind.Absolute) ? XNamespace.Get(name) + "Module" : name;
            return new XElement(elementName,
                new XAttribute("Name", Name),
                new XAttribute("Note", Note),
                new XAttribute("AutoRun", AutoRun),
                new XAttribute("CallersRequireRecalculation", CallersRequireRecalculation),
                new XAttribute("ResultTable", ResultTableName),
                Parameters.Save("Parameters"),
                Groups.Save("Groups"),
                Report.Save("Report"));
        }

        /// <summary>
        /// A copy of the module, its parameters, groups and tables, of the module's project but not in its list of
        /// modules (a call runs the copy: its paths and formulas read the project); the result table of the copy is
        /// the copy of the result table, and a table an action reads is the copy of that table.
        /// </summary>
        public Module Clone()
        {
            Module module = new Module(Name)
            {
                Project = Project,
                Note = Note,
                AutoRun = AutoRun,
                CallersRequireRecalculation = CallersRequireRecalculation,
                Parameters = Parameters.Clone(),
            };

            foreach (Group group in Groups)
            {
                module.Groups.Add(group.Clone());
            }
            // The cloned actions carry the names of the tables they use (a derived table's source, a second table);
            // they point at the copies once every table is in.
            module.ReadReferences();

            Table resultTable = module.FindTableByName(ResultTableName);
            module.ResultTable = resultTable == null ? FSharpOption<Table>.None : FSharpOption<Table>.Some(resultTable);
            return module;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
