using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
namespace Morph.CSContracts.Transformations
{
    ///<summary>
    /// A metadata action
    ///</summary>
    [MiniHelp("Produce a table with the current dataset's metadata: column names, total row and column counts.")]
    [DisplayName("Table metadata")]
    [ActionCategory("Transform", "Advanced")]
    [HelpTopic("tablemetadata")]
    public class MetadataTransformation : ActionBase
    {
        ///<summary>
        /// Constructor
        ///</summary>
        public MetadataTransformation() : base(1, 1) { }

        private bool _totalRows;
        ///<summary>
        /// Total rows in the data
        ///</summary>
        public bool TotalRows { get { return _totalRows; } set { _totalRows = value; } }

        private bool _totalColumns;
        ///<summary>
        /// Total columns in the data
        ///</summary>
        public bool TotalColumns { get { return _totalColumns; } set { _totalColumns = value; } }

        private bool _columnNames;
        ///<summary>
        /// Column names
        ///</summary>
        public bool ColumnNames { get { return _columnNames; } set { _columnNames = value; } }

        private bool _vocabularySymbolCount;
        ///<summary>
        /// Return the total number of symbols that are actually in the table.
        ///</summary>
        public bool VocabularySymbolCount { get { return _vocabularySymbolCount; } set { _vocabularySymbolCount = value; } }

        private bool _vocabularyIsExact;
        ///<summary>
        /// Return whether the number of symbols is exact or whether it may be an under-estimate (i.e. there are more symbols than are shown)
        ///</summary>
        public bool IsVocabularyExact { get { return _vocabularyIsExact; } set { _vocabularyIsExact = value; } }

        ///<summary>
        /// Action description
        ///</summary>
        public override string Description
        {
            get
            {
                // When ArePropertiesValid is false this returns null rather than a placeholder
                // text.
                return ArePropertiesValid ? "Generate metadata" : null;
            }
        }

        /// <summary>
        /// Items come out in this fixed order, whatever order they were chosen in. With nothing
        /// chosen the collection is empty, so the documentation gets an empty list.
        /// </summary>
        private StringCollection RetrieveStringCollection()
        {
            var outputChoices = new StringCollection();
            if (TotalRows)
                outputChoices.Add("Total Rows");
            if (TotalColumns)
                outputChoices.Add("Total Columns");
            if (ColumnNames)
                outputChoices.Add("Column Names");
            if (VocabularySymbolCount)
                outputChoices.Add("Unique symbol count");
            if (IsVocabularyExact)
                outputChoices.Add("Symbol count is exact");
            return outputChoices;
        }

        /// <summary>
        /// Read from declaration
        /// </summary>
        /// <param name="data"></param>
        public override void ReadOverride(XElement data)
        {
            // A missing attribute loads as false, so a file written before an item existed loads
            // with that item off. These attribute names must match the ones written in Save.
            TotalRows = data.GetXAttributeBoolValue("totalRows", false);
            TotalColumns = data.GetXAttributeBoolValue("totalColumns", false);
            ColumnNames = data.GetXAttributeBoolValue("columnNames", false);
            // The attribute names for the two unique-count options differ from the property names;
            // keep them as they are, or saved files will no longer load these options.
            VocabularySymbolCount = data.GetXAttributeBoolValue("uniqueSymbolCount", false);
            IsVocabularyExact = data.GetXAttributeBoolValue("uniqueSymbolCountIsExact", false);
        }

        /// <summary>
        /// Save transformation
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override XElement Save(string name)
        {
            var result = base.Save(name);
            // XAttribute writes a bool as lowercase "true" or "false". All five options are always
            // written, including false ones.
            result.Add(new XAttribute("totalRows", TotalRows), new XAttribute("totalColumns", TotalColumns), new XAttribute("columnNames", ColumnNames));
            result.Add(new XAttribute("uniqueSymbolCount", VocabularySymbolCount), new XAttribute("uniqueSymbolCountIsExact", IsVocabularyExact));
            return result;
        }

        /// <summary>
        /// Generate documentation
        /// </summary>
        /// <param name="step"></param>
        /// <param name="appendices"></param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("This transformation produces a table with the following metadata attributes:", null);
            // StringCollection is non-generic, so Cast<string> is needed to hand the List a typed
            // sequence.
            step.Items.Add(new List(ListType.Unordered, RetrieveStringCollection().Cast<string>()));
        }
    }
}
