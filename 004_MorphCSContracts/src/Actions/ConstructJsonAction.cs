using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The action that gathers together the values of a specified column into either one JSON or one JSON per group.
    /// </summary>
    [DisplayName("Construct JSON")]
    [HelpTopic("constructjson")]
    [MiniHelp("Roll up column values into one JSON or one JSON per group.")]
    [ActionCategory("Transform", new[] { "Web" })]
    [ActionCapability(ActionCapability.ConstructJson)]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
    public partial class ConstructJsonAction : ActionBase
    {
        ConstructJsonMode mode;
        // Starts as an empty string and the group columns as an empty collection, so a fresh
        // instance can be saved and described without null checks.
        string columnName = string.Empty;
        bool makeArrayForSingleObject;
        bool excludeNullsFromArrays;
        bool groupByColumns;
        StringCollection groupColumns = new StringCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstructJsonAction" /> class.
        /// </summary>
        public ConstructJsonAction()
            : base(1, 1)
        {
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public ConstructJsonMode Mode { get { return mode; } set { mode = value; } }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        public string ColumnName { get { return columnName; } set { columnName = value; } }

        /// <summary>
        /// Gets the make array for single object.
        /// </summary>
        public bool MakeArrayForSingleObject { get { return makeArrayForSingleObject; } set { makeArrayForSingleObject = value; } }

        /// <summary>
        /// Gets the exclude nulls from arrays.
        /// </summary>
        public bool ExcludeNullsFromArrays { get { return excludeNullsFromArrays; } set { excludeNullsFromArrays = value; } }

        /// <summary>
        /// Gets the group by columns.
        /// </summary>
        public bool GroupByColumns { get { return groupByColumns; } set { groupByColumns = value; } }

        /// <summary>
        /// Gets the group columns.
        /// </summary>
        public StringCollection GroupColumns { get { return groupColumns; } set { groupColumns = value; } }

        /// <summary>
        /// Allows an action to validate its properties.
        /// Should be overriden if the action has property validation.
        /// The base implementation should NOT be called.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // A column is required only in this mode. The other modes build JSON without a single
            // source column.
            if (Mode == ConstructJsonMode.ObjectPerRowArrayFromObjects)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, ColumnName,
                                                                PropertyDisplayNames.ColumnName,
                                                                false);
                ValidationUtil.ValidateColumnName(res,
                                                    ColumnName,
                                                    PropertyDisplayNames.ColumnName);
            }

            // Turning grouping on with no columns is an error. The check also covers a null
            // collection, which the public setter allows.
            if (GroupByColumns && CollectionUtil.IsListNullOrEmpty(GroupColumns))
            {
                res.Add(EmptyGroupColumns);
            }

            // Column existence can only be checked once the input dataset is known. Until then
            // only the checks above apply.
            if (IsFirstInputCalculated && GroupByColumns)
            {
                ValidationUtil.ValidateColumnsExistence(res,
                                                        FirstInput.Dataset,
                                                        GroupColumns);
            }
        }

        /// <summary>
        /// Gets the description of the action.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    if (Mode == ConstructJsonMode.ObjectPerRowArrayFromObjects)
                    {
                        // Only this mode names its source column in the description. Every other
                        // mode shares one fixed text.
                        return ConstructJsonColumn + ContractsUtil.ColumnName(ColumnName) + JsonOneRow;
                    }

                    return ConstructJsonMultiple;
                }

                return null;
            }
        }

        /// <summary>
        /// Collects the column names used in a concrete action (but not in its inputs' calculations!)
        /// </summary>
        public override void CollectColumnNames()
        {
            // Mode-specific and grouping columns are reported only while the setting that uses
            // them is active. A stale ColumnName or group list therefore never counts as a usage.
            if (Mode == ConstructJsonMode.ObjectPerRowArrayFromObjects)
            {
                CollectColumnNames(ColumnName);
            }

            if (GroupByColumns)
            {
                CollectColumnNames(GroupColumns);
            }
        }

        /// <summary>
        /// Called by <see cref="SerializationBase.Read" />.
        /// Should be overriden to perform actual reading of the serialized items.
        /// The base implementation should NOT be called.
        /// </summary>
        /// <param name="data"></param>
        public override void ReadOverride(XElement data)
        {
            // Mode is read first because it decides which attributes follow. A missing attribute
            // means ObjectPerRowArrayFromObjects.
            Mode = Util.XmlUtil.GetXAttributeEnumValue<ConstructJsonMode>(data, XmlProperties.Mode, ConstructJsonMode.ObjectPerRowArrayFromObjects);

            if (Mode == ConstructJsonMode.ObjectPerRowArrayFromObjects)
            {
                ColumnName = Util.XmlUtil.GetXAttributeValue(data, XmlProperties.ColumnName, true);
                // Attributes that belong to the other mode are not read, so those properties keep
                // whatever value the instance already had.
                MakeArrayForSingleObject = Util.XmlUtil.GetXAttributeBoolValue(data, XmlProperties.MakeArrayForSingleObject, false);
            }
            else if (Mode == ConstructJsonMode.ArrayPerColumn)
            {
                ExcludeNullsFromArrays = Util.XmlUtil.GetXAttributeBoolValue(data, XmlProperties.ExcludeNullsFromArrays, false);
            }

            GroupByColumns = Util.XmlUtil.GetXAttributeBoolValue(data, XmlProperties.GroupByColumns, false);

            // The group column element is read only when grouping is on, which mirrors Save.
            // Otherwise the existing collection is left untouched.
            if (GroupByColumns)
            {
                GroupColumns.Read(data.Element(XmlProperties.GroupColumns));
            }
        }

        /// <summary>
        /// Called by <see cref="SerializationBase.Save" />.
        /// Should be overriden to perform serialization.
        /// The base implementation should be called first.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);

            // Save writes only the attributes of the current mode and the group list only while
            // grouping is on. Values for inactive settings do not survive a save and reload.
            data.Add(XmlUtil.CreateAttribute(XmlProperties.Mode, Mode));

            if (Mode == ConstructJsonMode.ObjectPerRowArrayFromObjects)
            {
                data.Add(XmlUtil.CreateAttribute(XmlProperties.ColumnName, ColumnName),
                        XmlUtil.CreateAttribute(XmlProperties.MakeArrayForSingleObject, MakeArrayForSingleObject));
            }
            else if (Mode == ConstructJsonMode.ArrayPerColumn)
            {
                data.Add(XmlUtil.CreateAttribute(XmlProperties.ExcludeNullsFromArrays, ExcludeNullsFromArrays));
            }

            data.Add(XmlUtil.CreateAttribute(XmlProperties.GroupByColumns, GroupByColumns));

            if (GroupByColumns)
            {
                data.Add(GroupColumns.Save(XmlProperties.GroupColumns));
            }

            return data;
        }

        public override ActionBase Clone()
        {
            var aaToReturn = Clone<ConstructJsonAction>();

            aaToReturn.Mode = Mode;
            aaToReturn.ColumnName = ColumnName;
            aaToReturn.MakeArrayForSingleObject = MakeArrayForSingleObject;
            aaToReturn.ExcludeNullsFromArrays = ExcludeNullsFromArrays;
            aaToReturn.GroupByColumns = GroupByColumns;
            // The collection is cloned so that editing the copy's group columns cannot change this
            // instance. The other fields are value types or an immutable string.
            aaToReturn.GroupColumns = GroupColumns.Clone();

            return aaToReturn;
        }

        /// <summary>
        /// Gets the documentation of the action.
        /// </summary>
        /// <param name="step"><see cref="Step"/> to add documentation to.</param>
        /// <param name="appendices">Documentation <see cref="Appendices"/>. Used to store additional information, that is not documented directly in <paramref name="step"/></param>.
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // The documentation branches the same way as Description. Every mode other than
            // ObjectPerRowArrayFromObjects uses the shared "multiple" text.
            if (Mode == ConstructJsonMode.ObjectPerRowArrayFromObjects)
            {
                step.Description.AddText(ConstructJsonColumn + ContractsUtil.ColumnName(ColumnName) + whichContains);

                step.Description.AddText(matchingColumnNames);

                if (MakeArrayForSingleObject)
                {
                    step.Description.AddText(SingleObjectsInArray);
                }
                else
                {
                    step.Description.AddText(SingleObjectsNotInArray);
                }
            }
            else
            {
                step.Description.AddText(ConstructJsonMultipleForDescription);

                if (ExcludeNullsFromArrays)
                {
                    step.Description.AddText(ExcludeNull);
                }

                step.Description.AddText(matchingColumnNames);
            }

            if (GroupByColumns)
            {
                // An introductory paragraph followed by a bullet list of the group column names.
                step.AddParagraph(putIntoOneJSON);
                step.Items.Add(new Documentation.List(ListType.Unordered, GroupColumns.ToColumnNames()));
            }
        }
    }
}
