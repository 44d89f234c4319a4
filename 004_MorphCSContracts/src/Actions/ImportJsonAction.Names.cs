namespace Morph.CSContracts.Actions
{
    public partial class ImportJsonAction
    {
        /// <summary>
        /// The property name the JSON path is validated under, and the validation error.
        /// </summary>
        private const string LB_ImportJson_JsonPath = "JSON path";

        private const string ER_ImportJson_NoPropertyToImport = "No JSON property to import is selected.";

        private const string SR_ImportJson_Import = "Import JSON from ";

        /// <summary>
        /// XML names the step saves its settings under.
        /// </summary>
        private const string XE_InputFile = "InputFile";

        private const string XE_Encoding = "Encoding";

        private const string XA_JsonParsingMode = "JsonParsingMode";

        private const string XE_JsonPath = "JsonPath";

        private const string XA_ColumnNamesMode = "ColumnNamesMode";

        private const string XA_ImportAllProperties = "ImportAllProperties";

        private const string XE_JsonProperties = "JsonProperties";

        /// <summary>
        /// Documentation texts.
        /// </summary>
        private const string DC_Import2 = "Import data from {0}. ";

        private const string DC_Import_Single = "a JSON file";

        private const string DC_Import_Multiple = "several JSON files";

        private const string DC_WholeJSON = "the whole JSON document";

        private const string DC_Val_JsonPath = "JSON path";

        private const string DC_JsonPath = "JSON path: ";

        private const string DC_Dot = ". ";

        private const string DC_UseDataColumnNamesIsEnabled = "Use property names as column names: ";

        private const string DC_Yes = "yes";

        private const string DC_No = "no";

        private const string DC_Section_InputFile = "JSON";

        private const string DC_FollowingProperiesWillBeImported = "The following properties will be imported:";

        private const string DC_JsonSource = "JSON source";

        private const string DC_JsonParsingModeIsEnabled = "Parsing mode: ";
    }
}
