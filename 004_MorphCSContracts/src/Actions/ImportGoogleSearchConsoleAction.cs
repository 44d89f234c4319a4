/*
 * Configures an import step that pulls metrics from Google Search Console through a data
 * connector, using a site URL, a list of dimensions and a from/to pair of calendar dates.
 * GetDateRange turns the two CalendarDate settings into concrete DateTime values. A day-count
 * setting is measured from the other end of the range, so at most one end may be a day count;
 * validation and GetDateRange both enforce this. ReadOverride and Save use the same XML element
 * names, and Clone copies each setting and rebinds the two dates to the new action.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Import from Google Search Console")]
    [HelpTopic("importgooglesearchconsole")]
    [MiniHelp("Import metrics from Google Search Console.")]
    [ActionCategory("Import", "App/Cloud")]
    [ActionCapability(ActionCapability.ImportData)]
    [UiOwner(CodeOwners.Eugene_Zaltezo)]
    [LogicOwner(CodeOwners.Eugene_Zaltezo)]
    public class ImportGoogleSearchConsoleAction : ActionBase, IActionWithDataConnector<GoogleSearchConsoleDataConnector>
    {
        /// <summary>
        /// Both dates are created with this action as their owner; Clone does the same by passing
        /// the new action.
        /// </summary>
        public ImportGoogleSearchConsoleAction()
            : base(1, 1)
        {
            FromDate = new CalendarDate(this);
            ToDate = new CalendarDate(this);
        }

        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        public DataConnectorDefinition DataConnectorDefinition
        {
            get => dataConnectorDefinition;
            set => dataConnectorDefinition = value;
        }

        public void SetDataConnectorReference(string name, bool isShared) =>
            DataConnectorDefinition.SetReference(name, isShared);

        public DependencyKind DependencyKind => DependencyKind.Inbound;

        private CalendarDate fromDate;

        public CalendarDate FromDate
        {
            get => fromDate;
            set => fromDate = value;
        }

        private CalendarDate toDate;

        public CalendarDate ToDate
        {
            get => toDate;
            set => toDate = value;
        }

        private StringCollection dimensions = new();

        public StringCollection Dimensions
        {
            get => dimensions;
            set => dimensions = value;
        }

        private TypifiedText siteUrl = new(TypifiedTextType.Text);

        public TypifiedText SiteUrl
        {
            get => siteUrl;
            set => siteUrl = value;
        }

        /// <summary>
        /// Returns (start, end). If both ends were day counts, neither would have a fixed date to
        /// count from, so that case throws before any resolution starts.
        /// </summary>
        public System.Tuple<System.DateTime, System.DateTime> GetDateRange()
        {
            if (FromDate.Type == CalendarDateType.Days && ToDate.Type == CalendarDateType.Days)
            {
                throw new System.Exception("From Date and To Date cannot both specify a day count.");
            }

            // From is resolved with isFrom true so that a day count on it counts backwards from
            // To; To counts forwards from From.
            return new System.Tuple<System.DateTime, System.DateTime>(
                GetDateRangeItemValue(FromDate, ToDate, true),
                GetDateRangeItemValue(ToDate, FromDate, false));
        }

        /// <summary>
        /// Checks the connector, a required site URL and both dates against the module parameters
        /// and the first input.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, CommonErrorStrings.ConnectionProperties);
            SiteUrl.ValidateProperties(res, "Site URL", true, this.Module.Parameters, FirstInput);
            FromDate.ValidateProperties(res, this.Module.Parameters, FirstInput, "From Date", "From Date");
            ToDate.ValidateProperties(res, this.Module.Parameters, FirstInput, "To Date", "To Date");

            // Applies the same rule as GetDateRange, but adds a validation error instead of
            // throwing, so a bad pair is reported before any range is resolved.
            if (FromDate.Type == CalendarDateType.Days && ToDate.Type == CalendarDateType.Days)
            {
                res.Add("From Date and To Date cannot both specify a day count.");
            }
        }

        /// <summary>
        /// Returns null while any property is invalid.
        /// </summary>
        public override string Description =>
            !ArePropertiesValid
                ? null
                : $"Import metrics from Google Search Console.";

        /// <summary>
        /// Only the connector's validity decides whether the metadataset input is described as
        /// valid; the other settings have no effect here.
        /// </summary>
        public override InputOutputDescription InputOutputDescription =>
            !DataConnectorDefinition.ArePropertiesValid(this.Module.Parameters) ?
                    new InputOutputDescription("Metadataset", string.Empty, false) :
                    new InputOutputDescription("Metadataset", DataConnectorDefinition.Description, true);

        /// <summary>
        /// The selected dimension names are the column names this step reports.
        /// </summary>
        public override void CollectColumnNames() => CollectColumnNames(Dimensions);

        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            FromDate.CollectParameterNames(RefParameterNames);
            ToDate.CollectParameterNames(RefParameterNames);
            SiteUrl.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Element names here must stay in step with Save, or saved settings will not load back.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("DataConnector"));
            FromDate.Read(data.Element("FromDate"));
            ToDate.Read(data.Element("ToDate"));
            Dimensions.Read(data.Element("Dimensions"));
            SiteUrl.Read(data.Element("SiteUrl"));
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);

            result.Add(
                DataConnectorDefinition.Save("DataConnector"),
                FromDate.Save("FromDate"),
                ToDate.Save("ToDate"),
                Dimensions.Save("Dimensions"),
                SiteUrl.Save("SiteUrl"));

            return result;
        }

        public override ActionBase Clone()
        {
            ImportGoogleSearchConsoleAction clone = Clone<ImportGoogleSearchConsoleAction>();

            clone.DataConnectorDefinition = DataConnectorDefinition.Clone();

            // The dates are cloned with the clone as owner, matching how the constructor binds
            // them.
            clone.FromDate = FromDate.Clone(clone);
            clone.ToDate = ToDate.Clone(clone);

            clone.Dimensions = Dimensions.Clone();
            clone.SiteUrl = SiteUrl.Clone();

            return clone;
        }

        /// <summary>
        /// Resolves the range first, so any exception from GetDateRange escapes from here too; both
        /// dates are printed as yyyy-MM-dd with the time dropped.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            System.Tuple<System.DateTime, System.DateTime> dateRange = GetDateRange();

            step.Description.AddText(
                $"Import metrics from Google Search Console, using the {DataConnectorDefinition.Description} " +
                $"data connector, for the date range of {dateRange.Item1.Date:yyyy-MM-dd} to {dateRange.Item2.Date:yyyy-MM-dd}.");

            step.AddParagraph("Dimensions");
            step.AddUnorderedList(Dimensions);
        }

        /// <summary>
        /// Resolves one end of the range. A fixed date comes from the module parameters or the
        /// first input, Today is the local date at midnight, and a day count is measured from the
        /// other end.
        /// </summary>
        private System.DateTime GetDateRangeItemValue(CalendarDate item, CalendarDate otherItem, bool isFrom)
        {
            switch (item.Type)
            {
                case CalendarDateType.Date:
                    System.Nullable<System.DateTime> itemResult = item.Date.GetDateValue(this.Module.Parameters, this.FirstInput);
                    if (!itemResult.HasValue)
                    {
                        throw new System.Exception("Specified date has no value.");
                    }
                    return itemResult.Value;

                case CalendarDateType.Today:
                    return System.DateTime.Now.Date;

                case CalendarDateType.Days:
                    System.Nullable<int> numDays = item.Days.GetIntValue(this.Module.Parameters, this.FirstInput);
                    if (!numDays.HasValue) { throw new System.Exception("Specified number of days has no value."); }
                    int days = numDays.Value;

                    // The other end is resolved with no partner, so if it is itself a day count
                    // the recursive call hits the null check and throws instead of recursing
                    // again.
                    System.DateTime otherDate =
                        otherItem == null
                        ? throw new System.InvalidOperationException("Invalid configuration: this item type is only")
                        : GetDateRangeItemValue(otherItem, null, false);

                    // The count includes both ends. For example, if To resolves to day D and From
                    // is 7 days, From becomes D minus 6 days, so the range covers 7 days. A To of
                    // 7 days counts forward from From in the same way.
                    return isFrom ? otherDate.AddDays(-(days - 1)) : otherDate.AddDays(days - 1);

                // Any other date type is unsupported and throws.
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
