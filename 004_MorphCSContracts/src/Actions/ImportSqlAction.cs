/*
 * Describes a step that imports a table from a relational database, with the SQL held either in a
 * Query built in the visual editor or read from a file through a separate connector.
 * QueryLocationType selects the branch: the DataConnectorDefinition property, validation,
 * parameter and column collection, path dependencies, persistence and documentation each check it
 * to choose between the Query and the file settings. Both sets of settings exist side by side and
 * Clone copies both, but Save writes only the active set. OverrideOutput holds a dataset that
 * InvalidateOutput discards.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Import from database")]
    [HelpTopic("importsql")]
    [MiniHelp("Import table from a relational database using a visual query or custom SQL.")]
    [ActionCategory("Import", "Database")]
    [ActionCapability(ActionCapability.QueryDatabase)]
    [ActionCapability(ActionCapability.ImportData)]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
    public class ImportSqlAction : ActionBase, IActionWithDataConnector<DbDataConnectorBase>, IActionWithOverrideOutput, IActionWithPathDependencies
    {
        /// <summary>
        /// Read with VisualEditor as its default. Validation, CollectPathDependencies and
        /// CollectColumnNames test for File explicitly, while CollectParameterNames, ReadOverride
        /// and Save treat any value other than VisualEditor as File.
        /// </summary>
        private QueryLocationType _queryLocationType;
        private Query _query;

        /// <summary>
        /// Connector used only in File mode; it is a public field, separate from the connector
        /// inside Query.
        /// </summary>
        public DataConnectorDefinition FileDataConnectorDefinition = new DataConnectorDefinition();

        private TypifiedPath _fileName = new TypifiedPath();

        private TextEncoding _textEncoding = new TextEncoding();

        /// <summary>
        /// Save does not write this, ReadOverride does not read it and Clone does not assign it;
        /// InvalidateOutput sets it to null after the base invalidation.
        /// </summary>
        private Morph.FSContracts.Dataset _overrideOutput;


        public ImportSqlAction() : base(1, 1)
        {
            Query = new Query();
        }

        /// <summary>
        /// Keeps the given Query instance as is; in VisualEditor mode ReadOverride later reads into
        /// that same object.
        /// </summary>
        public ImportSqlAction(Query query)
            : base(1, 1)
        {
            Query = query;
        }


        public QueryLocationType QueryLocationType
        {
            get
            {
                return _queryLocationType;
            }
            set
            {
                _queryLocationType = value;
            }
        }


        public DependencyKind DependencyKind
        {
            get
            {
                return DependencyKind.Inbound;
            }
        }

        public Query Query
        {
            get
            {
                return _query;
            }
            set
            {
                _query = value;
            }
        }

        public TypifiedPath FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public TextEncoding FileEncoding
        {
            get
            {
                return _textEncoding;
            }
            set
            {
                _textEncoding = value;
            }
        }


        public Dataset OverrideOutput
        {
            get
            {
                return _overrideOutput;
            }
            set
            {
                _overrideOutput = value;
            }
        }

        public override void InvalidateOutput()
        {
            base.InvalidateOutput();
            OverrideOutput = null;
        }

        /// <summary>
        /// VisualEditor validates only the Query, and File validates the file connector and the
        /// file path; any other location type adds no errors.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            if (QueryLocationType == QueryLocationType.VisualEditor)
            {
                Query.ValidateProperties(Module.Parameters, res, FirstInput);
            }
            else if (QueryLocationType == QueryLocationType.File)
            {
                FileDataConnectorDefinition.ValidateProperties(res, Module.Parameters, Strings.Key_96308615);
                FileName.ValidateProperties(res, Strings.Key_96308640, true, Project, Module.Parameters, FirstInput, true);
            }
        }

        /// <summary>
        /// Returns null while properties are invalid. A query-builder query in VisualEditor mode
        /// names its table; custom SQL and File mode get the generic wording. Both end with the
        /// description of the connector that DataConnectorDefinition selects.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    if (QueryLocationType == QueryLocationType.VisualEditor
                        && Query.QueryType == SqlQueryType.QueryBuilder)
                    {
                        return Strings.Key_96535417 + Query.Model.TableName.ToString(Strings.Key_96266636, Strings.Key_96302801)
                            + Strings.Key_96275959 + DataConnectorDefinition.Description;
                    }
                    else
                    {
                        return Strings.Key_96535442 + DataConnectorDefinition.Description;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Validity depends only on the connector chosen by QueryLocationType, not on the query or
        /// the file path.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if (this.DataConnectorDefinition.ArePropertiesValid(Module.Parameters))
                {
                    return new InputOutputDescription(Strings.Key_96482699, DataConnectorDefinition.Description, true);
                }
                else
                {
                    return new InputOutputDescription(Strings.Key_96482699, string.Empty, false);
                }
            }
        }

        /// <summary>
        /// Returns an empty array unless in File mode, where the SQL file path is the single
        /// dependency, marked Read rather than the Inbound kind that the DependencyKind property
        /// reports.
        /// </summary>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            if (this.QueryLocationType != QueryLocationType.File)
            {
                return new PathInfo[0];
            }
            return new PathInfo[] {
                PathInfo.FromTypifiedPath(this.FileName, this.Project, parameters,this.FirstInput, false, DependencyKind.Read)
            };
        }


        /// <summary>
        /// Only the file path can add column names; the visual query adds none here.
        /// </summary>
        public override void CollectColumnNames()
        {
            if (QueryLocationType == QueryLocationType.File)
            {
                FileName.CollectColumnNames(RefColumnNames);
            }
        }

        public override void CollectParameterNames()
        {
            if (QueryLocationType == QueryLocationType.VisualEditor)
            {
                Query.CollectParameterNames(RefParameterNames);
            }
            else
            {
                FileDataConnectorDefinition.CollectParameterNames(RefParameterNames);
                FileName.CollectParameterNames(RefParameterNames);
            }
        }


        /// <summary>
        /// Read-only switch between Query's connector and FileDataConnectorDefinition, so changing
        /// a connector means changing one of those objects.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                if (QueryLocationType == QueryLocationType.VisualEditor)
                    return Query.DataConnectorDefinition;
                else
                    return FileDataConnectorDefinition;
            }
        }

        /// <summary>
        /// Sets the reference on both connectors, so it is already in place whichever location type
        /// is chosen later.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorReferenceResolver.SetDataConnectorReference(Query.DataConnectorDefinition, name, isShared);
            DataConnectorReferenceResolver.SetDataConnectorReference(FileDataConnectorDefinition, name, isShared);
        }


        /// <summary>
        /// The location type is read first because it decides which child elements are read;
        /// elements of the other branch are ignored, and those objects keep their earlier contents.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            QueryLocationType = data.GetXAttributeEnumValue(Strings.Key_96538549, QueryLocationType.VisualEditor);
            if (QueryLocationType == QueryLocationType.VisualEditor)
            {
                Query.Read(data.Element(Strings.Key_96270440));
            }
            else
            {
                FileDataConnectorDefinition.Read(data.Element(Strings.Key_96538429));
                FileName.Read(data.Element(Strings.Key_96301146));
                FileEncoding.Read(data.Element(Strings.Key_96538469));
            }
        }

        /// <summary>
        /// Writes the location type attribute so that ReadOverride can pick the same branch; only
        /// the active branch's elements follow.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement x = base.Save(name);
            x.Add(XmlUtil.CreateAttribute(Strings.Key_96538549, QueryLocationType));
            if (QueryLocationType == QueryLocationType.VisualEditor)
            {
                x.Add(Query.Save(Strings.Key_96270440));
            }
            else
            {
                x.Add(FileDataConnectorDefinition.Save(Strings.Key_96538429));
                x.Add(FileName.Save(Strings.Key_96301146));
                x.Add(FileEncoding.Save(Strings.Key_96538469));
            }
            return x;
        }

        /// <summary>
        /// Clones both branches whatever the location type, so switching the type on the copy keeps
        /// its inactive settings.
        /// </summary>
        public override ActionBase Clone()
        {
            ImportSqlAction x = Clone<ImportSqlAction>();
            x.QueryLocationType = this.QueryLocationType;
            x.Query = this.Query.Clone();
            x.FileDataConnectorDefinition = this.FileDataConnectorDefinition.Clone();
            x.FileName = this.FileName.Clone();
            x.FileEncoding = this.FileEncoding.Clone();
            return x;
        }

        /// <summary>
        /// Documents the selected connector first, then either the query, using the appendix
        /// threshold reached through Table.Group.Project, or the file path followed by its
        /// encoding.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, this.Project, sharedDataConnectors, Module.Parameters, Strings.Key_96482691, Strings.Key_96262962);
            if (QueryLocationType == QueryLocationType.VisualEditor)
            {
                Query.GenerateDocumentation(step, appendices, this.Table.Group.Project.DocumentationAppendixThreshold);
            }
            else
            {
                step.Description.AddText(Strings.Key_96538556, null);
                FileName.AddToDocumentation(step.Description, Strings.Key_96302801);
                step.Description.AddText(Strings.Key_96538570 + FileEncoding.GenerateDocumentation(Strings.Key_96322237) + Strings.Key_96262962, null);
            }
        }
    }
}
