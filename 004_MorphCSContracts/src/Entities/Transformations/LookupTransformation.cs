/*
 * Holds the settings for a lookup step that names one column of the first input (ColumnName) and
 * two columns of a second table (LookupColumnName, ReturnColumnName). CreateNewColumn decides
 * whether Description and documentation name ReturnColumnName or ColumnName as the target.
 * NoMatchOption covers rows without a match. Only UseDefault brings DefaultValue into validation,
 * parameter collection, reading, saving and documentation. The lookup table is kept as a stored
 * name read by ReadOverride and as a Table resolved by ReadReferences, whose setter links
 * SecondInput.
 */
using System.Xml.Linq;
using System.ComponentModel;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Adds or replaces a column using a lookup table.
    /// </summary>
    [Tags(new[] { "Basic" })]
    [DisplayName("Lookup")]
    [HelpTopic("map")]
    [MiniHelp("Add or replace a column using a lookup table. It's similar to VLOOKUP function in Excel.")]
    public class LookupTransformation : TransformationBase
    {
        // Column of the first input; it is also the named target when CreateNewColumn is false.
        private string _columnName;
        // Column of the lookup table, checked against that table's dataset.
        private string _lookupColumnName;
        // Column of the lookup table; it is named as the target when CreateNewColumn is true.
        private string _returnColumnName;
        private string _lookupTableName;
        private Table _lookupTable;
        // Left at false by the constructor, which matches the fallback that ReadOverride uses.
        private bool _createNewColumn;
        // Starts as KeepOriginal, the enum's first member, which is also the ReadOverride
        // fallback.
        private NoMatchOption _valueNotFoundOption;
        // Takes part only under NoMatchOption.UseDefault; for the other options it is kept but
        // ignored.
        private TypifiedExpression _defaultValue;

        #region Constructor
        public LookupTransformation()
            : base(2, 1)
        {
            _columnName = string.Empty;
            _lookupColumnName = string.Empty;
            _returnColumnName = string.Empty;
            _lookupTableName = string.Empty;
            // Starts as a constant expression, so the UseDefault branches have an object to call
            // into.
            _defaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);
        }

        #endregion

        #region Properties

        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        public string LookupColumnName
        {
            get { return _lookupColumnName; }
            set { _lookupColumnName = value; }
        }

        public string ReturnColumnName
        {
            get { return _returnColumnName; }
            set { _returnColumnName = value; }
        }

        public bool CreateNewColumn
        {
            get { return _createNewColumn; }
            set { _createNewColumn = value; }
        }

        public NoMatchOption ValueNotFoundOption
        {
            get { return _valueNotFoundOption; }
            set { _valueNotFoundOption = value; }
        }

        public TypifiedExpression DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        public Table LookupTable
        {
            get { return _lookupTable; }
            set
            {
                // Setting a table copies its name and links SecondInput. Null unlinks SecondInput
                // but leaves the stored name.
                _lookupTable = value;
                if (_lookupTable != null)
                {
                    SecondInput = _lookupTable.Output;
                    LookupTableName = _lookupTable.Name;
                }
                else
                    SecondInput = null;
            }
        }

        public string LookupTableName
        {
            // The linked table's name comes first; the stored name is the fallback before
            // ReadReferences or after unlinking.
            get { return _lookupTable != null ? _lookupTable.Name : _lookupTableName; }
            set { _lookupTableName = value; }
        }

        public override Table SecondTable
        {
            get { return LookupTable; }
            set { LookupTable = value; }
        }

        public override string SecondTableName
        {
            get { return LookupTableName; }
            set { LookupTableName = value; }
        }

        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Only a rename of the current lookup table, compared by reference, updates the stored
            // name.
            if (table == SecondTable)
                LookupTableName = newName;
        }

        #endregion

        #region Validation

        #region Overrides of TransformationBase
        protected override void ValidatePropertiesOverride(Project proj, Errors.ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, r.ia(-1102608010), false);
            ValidationUtil.ValidateRequiredStringProperty(res, LookupColumnName, r.ia(-1102642962), false);
            ValidationUtil.ValidateRequiredStringProperty(res, ReturnColumnName, r.ia(-1102642950), false);
            // DefaultValue is checked only under UseDefault, so an incomplete default does not
            // block KeepOriginal or MakeEmpty.
            if (ValueNotFoundOption == NoMatchOption.UseDefault)
                DefaultValue.ValidateProperties(res, r.ia(-1102642986), true);

            // The source column is checked in the first input and the other two in the lookup
            // table, each only once that input is calculated.
            if (IsFirstInputCalculated)
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName, null);

            if (IsSecondInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, LookupColumnName, LookupTable.Name);
                ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, ReturnColumnName, LookupTable.Name);
            }
        }

        #endregion
        #endregion

        #region Overrides

        public override string Description
        {
            get
            {
                // CreateNewColumn true names ReturnColumnName as the target, and false names
                // ColumnName. Invalid settings still return null after this choice.
                var target = CreateNewColumn ? r.ia(-1102643151) + ContractsUtil.ColumnName(ReturnColumnName) : r.ia(-1102643166) + ContractsUtil.ColumnName(ColumnName);
                if (!ArePropertiesValid)
                    return null;
                return target + r.ia(-1102643196) + ContractsUtil.ColumnName(LookupColumnName) + r.ia(-1102581121) + ContractsUtil.TableName(LookupTableName);
            }
        }

        public override void CollectParameterNames()
        {
            // Parameters inside DefaultValue count only when the default will actually be used.
            if (ValueNotFoundOption == NoMatchOption.UseDefault)
                DefaultValue.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            // All three column names are reported, with ColumnName included even when
            // CreateNewColumn is true.
            CollectColumnNames(new[] { ColumnName, LookupColumnName, ReturnColumnName });
        }

        public override void ReadOverride(XElement data)
        {
            ColumnName = XmlUtil.GetXAttributeValue(data, r.ia(-1102593674), true);
            LookupColumnName = XmlUtil.GetXAttributeValue(data, r.ia(-1102577834), true);
            ReturnColumnName = XmlUtil.GetXAttributeValue(data, r.ia(-1102643182), true);
            LookupTableName = XmlUtil.GetXAttributeValue(data, r.ia(-1102642309), true);
            // Missing attributes fall back to false and to KeepOriginal.
            CreateNewColumn = XmlUtil.GetXAttributeBoolValue(data, r.ia(-1102643095), false);
            ValueNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, r.ia(-1102643129), NoMatchOption.KeepOriginal);
            // The default-value element is read only when the option just read is UseDefault, so
            // the option must be read first.
            if (ValueNotFoundOption == NoMatchOption.UseDefault)
                DefaultValue.Read(data.Element(r.ia(-1102643111)));
        }

        public override void ReadReferences(XElement data, Project proj)
        {
            // Resolves the table by the stored name from ReadOverride; a found table links
            // SecondInput through the setter.
            LookupTable = proj.ModelObjects.FindTableByKey(LookupTableName);
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            // Empty strings are skipped, while the flag and option attributes below are always
            // written.
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102593674), ColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102642309), LookupTableName);
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102577834), LookupColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102643182), ReturnColumnName);
            res.Add(new XAttribute(r.ia(-1102643095), CreateNewColumn));
            res.Add(new XAttribute(r.ia(-1102643129), ValueNotFoundOption));
            // Mirrors ReadOverride: DefaultValue is persisted only under UseDefault, and is not
            // written for the other options.
            if (ValueNotFoundOption == NoMatchOption.UseDefault)
                res.Add(DefaultValue.Save(r.ia(-1102643111)));
            return res;
        }

        public override TransformationBase Clone()
        {
            // LookupTable is set before LookupTableName. The table is shared, while DefaultValue
            // gets its own Clone() result.
            return new LookupTransformation
                       {
                           ColumnName = ColumnName,
                           LookupTable = LookupTable,
                           LookupTableName = LookupTableName,
                           LookupColumnName = LookupColumnName,
                           ReturnColumnName = ReturnColumnName,
                           CreateNewColumn = CreateNewColumn,
                           ValueNotFoundOption = ValueNotFoundOption,
                           DefaultValue = DefaultValue.Clone()
                       };
        }

        public override void GenerateDocumentation(Step step)
        {
            var description = step.Description;
            description.AddText(r.ia(-1102642764));
            description.AddColumnName(ColumnName);
            description.AddText(r.ia(-1102642801));
            // Uses LookupTableName, so a stored name is used when no table is resolved.
            description.AddTableName(LookupTableName, true);
            description.AddText(r.ia(-1102642713));
            description.AddColumnName(LookupColumnName);
            description.AddText(r.ia(-1102589474));
            // The target sentence names ReturnColumnName for a new column and ColumnName
            // otherwise, matching Description.
            if (CreateNewColumn)
            {
                description.AddText(r.ia(-1102642697));
                description.AddColumnName(ReturnColumnName);
            }
            else
            {
                description.AddText(r.ia(-1102642732));
                description.AddColumnName(ColumnName);
            }
            description.AddText(r.ia(-1102642899));
            // The final branch covers UseDefault, which adds the default expression as its own
            // paragraph after the text.
            if (ValueNotFoundOption == NoMatchOption.KeepOriginal)
                description.AddText(r.ia(-1102642841));
            else if (ValueNotFoundOption == NoMatchOption.MakeEmpty)
                description.AddText(r.ia(-1102642824));
            else
            {
                description.AddText(r.ia(-1102642857));
                step.AddParagraph(new ExpressionText(DefaultValue.Value, DefaultValue.Type == TypifiedExpressionType.Constant));
            }
        }

        #endregion
    }

    /// <summary>
    /// Action for records with no match
    /// </summary>
    public enum NoMatchOption
    {
        /// <summary>
        /// As the first member, this is also the value of any NoMatchOption field that was never
        /// set.
        /// </summary>
        KeepOriginal,
        MakeEmpty,
        /// <summary>
        /// Only this option makes DefaultValue take part in validation, parameter collection,
        /// persistence and documentation.
        /// </summary>
        UseDefault
    }
}
