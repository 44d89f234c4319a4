/*
 * Configures a step that derives extra columns from one date/time column, one new column for each
 * checked component such as year, quarter, ISO week, first or last day of month or week, or hour,
 * minute and second parts. Each component is a boolean flag. Month, year-month and weekday also
 * carry a display type, and week start and end use WeekStartDay. CollectColumnNames and
 * GenerateDocumentation walk the same flags in one fixed order with matching literal column names,
 * and ReadOverride, Save and Clone list each flag again. A new component must therefore be added
 * in all five places, with the same XML attribute name on read and save.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;
using Res = Morph.CSContracts.Properties.Resources;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Make date/time columns")]
    [HelpTopic("makedatetimecolumns")]
    [MiniHelp("Create column(s) with date attributes such as year, quarter, or week number.")]
    [ActionCategory("Transform", "Advanced")]
    [ActionCapability(ActionCapability.AddColumn)]
    public class MakeDateTimeColumnsAction : ActionBase, IActionWithInitializableColumn
    {
        /// <summary>
        /// Source date/time column; it is also the first entry passed to CollectColumnNames.
        /// </summary>
        private string columnName = string.Empty;
        private bool formattedDate = false;
        /// <summary>
        /// Format string for the formatted-date column; it is validated only when formattedDate is
        /// set.
        /// </summary>
        private string format = string.Empty;
        private bool year = false;
        private bool quarter = false;
        private bool yearQuarter = false;
        private bool month = false;
        /// <summary>
        /// The three display-type fields and weekStartDay have no initializer, so until
        /// ReadOverride runs they hold the enum's zero value, not the English or Sunday defaults
        /// that ReadOverride uses.
        /// </summary>
        private DateTimePartDisplayType monthDisplayType;
        private bool yearMonth = false;
        private DateTimePartDisplayType yearMonthDisplayType;
        private bool day = false;
        private bool weekday = false;
        private DateTimePartDisplayType weekdayDisplayType;
        private bool dayOfYear = false;
        private bool isoWeekNumber = false;
        private bool monthStart = false;
        private bool monthEnd = false;
        private bool weekStart = false;
        private bool weekEnd = false;
        private WeekStartDay weekStartDay;
        private bool hour12 = false;
        private bool hour24 = false;
        private bool amPm = false;
        private bool minutes = false;
        private bool seconds = false;
        private bool milliseconds = false;

        #region Constructor

        public MakeDateTimeColumnsAction() : base(1, 1) { }

        #endregion

        #region Properties

        /// <summary>
        /// This names the existing source column; the generated columns get fixed names in
        /// CollectColumnNames, not names built from this one.
        /// </summary>
        [PropertyDisplayName(Constants.ColumnNameDisplayName)]
        [PropertyDescription(Constants.ColumnNameDescriptionNew, " Auto-populates the other column names.")]
        public string ColumnName
        {
            get { return this.columnName; }
            set { this.columnName = value; }
        }

        /// <summary>
        /// Turning this on makes Format required in validation and adds a second "Format" cell in
        /// the documentation table.
        /// </summary>
        [PropertyDisplayName("Formatted date string")]
        [PropertyDescription("Check to create a column with a string with date formatted such as '2020-03-15' or 'Mar-15-2020'.")]
        public bool FormattedDate
        {
            get { return this.formattedDate; }
            set { this.formattedDate = value; }
        }

        /// <summary>
        /// Saved even when empty, and shown as entered in the documentation's Format cell for the
        /// formatted-date row.
        /// </summary>
        [PropertyDisplayName("Custom format")]
        [PropertyDescription("Set date format.")]
        public string Format
        {
            get { return this.format; }
            set { this.format = value; }
        }

        [PropertyDisplayName("Year")]
        [PropertyDescription("Check to create a column with a year number as string.")]
        public bool Year
        {
            get { return this.year; }
            set { this.year = value; }
        }

        [PropertyDisplayName("Quarter")]
        [PropertyDescription("Check to create a column with a quarter number as string.")]
        public bool Quarter
        {
            get { return this.quarter; }
            set { this.quarter = value; }
        }

        [PropertyDisplayName("Year-quarter")]
        [PropertyDescription("Check to create a column with a string with year number and quarter number, such as '2020-Q1'.")]
        public bool YearQuarter
        {
            get { return this.yearQuarter; }
            set { this.yearQuarter = value; }
        }

        [PropertyDisplayName("Month")]
        [PropertyDescription("Check to create a column with a month number formatted according to selection below.")]
        public bool Month
        {
            get { return this.month; }
            set { this.month = value; }
        }

        /// <summary>
        /// Used here only by the documentation, and only when Month is checked; it is still saved
        /// and read when Month is off.
        /// </summary>
        [PropertyDisplayName("Month format")]
        [PropertyDescription("Select formatting for month number.")]
        public DateTimePartDisplayType MonthDisplayType
        {
            get { return this.monthDisplayType; }
            set { this.monthDisplayType = value; }
        }

        [PropertyDisplayName("Year-month")]
        [PropertyDescription("Check to create a column with a string with year number and month number, such as '2020-03'.")]
        public bool YearMonth
        {
            get { return this.yearMonth; }
            set { this.yearMonth = value; }
        }

        /// <summary>
        /// Used by the documentation only when YearMonth is checked, and written to XML either way.
        /// </summary>
        [PropertyDisplayName("Year-month format")]
        [PropertyDescription("Select formatting for month part of year-month.")]
        public DateTimePartDisplayType YearMonthDisplayType
        {
            get { return this.yearMonthDisplayType; }
            set { this.yearMonthDisplayType = value; }
        }

        [PropertyDisplayName("Day")]
        [PropertyDescription("Check to create a column with a day-of-the-month number.")]
        public bool Day
        {
            get { return this.day; }
            set { this.day = value; }
        }

        [PropertyDisplayName("Weekday")]
        [PropertyDescription("Check to create a column with a weekday number.")]
        public bool Weekday
        {
            get { return this.weekday; }
            set { this.weekday = value; }
        }

        /// <summary>
        /// Used by the documentation only when Weekday is checked, and written to XML either way.
        /// </summary>
        [PropertyDisplayName("Weekday format")]
        [PropertyDescription("Select formatting for weekday number.")]
        public DateTimePartDisplayType WeekdayDisplayType
        {
            get { return this.weekdayDisplayType; }
            set { this.weekdayDisplayType = value; }
        }

        [PropertyDisplayName("Day of the year")]
        [PropertyDescription("Check to create a column with day-of-the-year number. First day of the year's value is 1.")]
        public bool DayOfYear
        {
            get { return this.dayOfYear; }
            set { this.dayOfYear = value; }
        }

        [PropertyDisplayName("ISO week number")]
        [PropertyDescription("Check to create a column with week of year number. According to ISO 8601. Week #1 is the first week of the year containing Thursday, that is, first week with four (4) or more days in the year.")]
        public bool IsoWeekNumber
        {
            get { return this.isoWeekNumber; }
            set { this.isoWeekNumber = value; }
        }

        [PropertyDisplayName("First day of month")]
        [PropertyDescription("Check to create a column with value of first day of month.")]
        public bool MonthStart
        {
            get { return this.monthStart; }
            set { this.monthStart = value; }
        }

        [PropertyDisplayName("Last day of month")]
        [PropertyDescription("Check to create a column with value of last day of month.")]
        public bool MonthEnd
        {
            get { return this.monthEnd; }
            set { this.monthEnd = value; }
        }

        [PropertyDisplayName("First day of week")]
        [PropertyDescription("Check to create a column with value of first day of week.")]
        public bool WeekStart
        {
            get { return this.weekStart; }
            set { this.weekStart = value; }
        }

        [PropertyDisplayName("Last day of week")]
        [PropertyDescription("Check to create a column with value of last day of week.")]
        public bool WeekEnd
        {
            get { return this.weekEnd; }
            set { this.weekEnd = value; }
        }

        /// <summary>
        /// Shared by WeekStart and WeekEnd; the documentation shows it on both rows, and it is
        /// saved even when both are off.
        /// </summary>
        [PropertyDisplayName("Start day of the week")]
        [PropertyDescription("Select start day of the week. Used for creating columns with value of first day of week and value of last day of week.")]
        public WeekStartDay WeekStartDay
        {
            get { return this.weekStartDay; }
            set { this.weekStartDay = value; }
        }

        /// <summary>
        /// Hour12, Hour24 and AmPm are independent flags, and each checked one adds its own column.
        /// </summary>
        [PropertyDisplayName("Hours (12 hours format)")]
        [PropertyDescription("Check to create a column with hours in 12 hour format.")]
        public bool Hour12
        {
            get { return this.hour12; }
            set { this.hour12 = value; }
        }

        [PropertyDisplayName("Hours (24 hours format)")]
        [PropertyDescription("Check to create a column with hours in 24 hour format.")]
        public bool Hour24
        {
            get { return this.hour24; }
            set { this.hour24 = value; }
        }

        [PropertyDisplayName("AM/PM")]
        [PropertyDescription("Check to create a column with AM/PM.")]
        public bool AmPm
        {
            get { return this.amPm; }
            set { this.amPm = value; }
        }

        [PropertyDisplayName("Minutes")]
        [PropertyDescription("Check to create a column with minutes.")]
        public bool Minutes
        {
            get { return this.minutes; }
            set { this.minutes = value; }
        }

        [PropertyDisplayName("Seconds")]
        [PropertyDescription("Check to create a column with seconds.")]
        public bool Seconds
        {
            get { return this.seconds; }
            set { this.seconds = value; }
        }

        [PropertyDisplayName("Milliseconds")]
        [PropertyDescription("Check to create a column with milliseconds.")]
        public bool Milliseconds
        {
            get { return this.milliseconds; }
            set { this.milliseconds = value; }
        }

        #endregion

        #region Automatic naming

        /// <summary>
        /// Fills ColumnName only when it is still null or empty and marks the action as edited; a
        /// name that is already set is left alone, and IsEdited is then not touched.
        /// </summary>
        public void InitializeColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(this.ColumnName))
            {
                this.ColumnName = columnName;
                this.IsEdited = true;
            }
        }

        #endregion

        #region Validation

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Only the source column is checked, plus Format when FormattedDate is on; an action
            // with no component checked still passes.
            ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, "Column name");
            if (this.FormattedDate)
                ValidationUtil.ValidateRequiredStringProperty(res, this.Format, "Format");
        }

        #endregion

        #region Properties

        public override string Description
        {
            get
            {
                // Returns null while properties are invalid; the text names only the source
                // column, not the chosen components.
                if (ArePropertiesValid)
                    return "Create columns containing date/time components from column " + ContractsUtil.ColumnName(this.ColumnName);
                return null;
            }
        }

        #endregion

        #region Input/Output Columns

        public override void CollectColumnNames()
        {
            // The source column comes first, then one fixed name for each checked component in the
            // same order as the documentation table; for example, Year and Month checked on column
            // "Created" give Created, Year, Month.
            List<string> columns = [this.ColumnName];

            if (this.FormattedDate)
                columns.Add("Formatted date string");

            if (this.Year)
                columns.Add("Year");
            if (this.Quarter)
                columns.Add("Quarter");
            if (this.YearQuarter)
                columns.Add("Year-Quarter");
            if (this.Month)
                columns.Add("Month");
            if (this.YearMonth)
                columns.Add("Year-Month");
            if (this.Day)
                columns.Add("Day");
            if (this.Weekday)
                columns.Add("Weekday");
            if (this.DayOfYear)
                columns.Add("Day of year");
            if (this.IsoWeekNumber)
                columns.Add("ISO Week number");
            if (this.MonthStart)
                columns.Add("Month first day");
            if (this.MonthEnd)
                columns.Add("Month last day");
            if (this.WeekStart)
                columns.Add("Week first day");
            if (this.WeekEnd)
                columns.Add("Week last day");
            if (this.Hour12)
                columns.Add("Hours (12h)");
            if (this.Hour24)
                columns.Add("Hours (24h)");
            if (this.AmPm)
                columns.Add("AmPm");
            if (this.Minutes)
                columns.Add("Minutes");
            if (this.Seconds)
                columns.Add("Seconds");
            if (this.Milliseconds)
                columns.Add("Milliseconds");

            // The added names are literals not derived from ColumnName, so they are the same
            // whichever source column is chosen.
            CollectColumnNames(columns);
        }

        #endregion

        #region IO

        /// <summary>
        /// Attribute names mix casing ("Format", "Year", "yearQuarter", "weekday"), and each must
        /// match the name used in Save letter for letter.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            this.ColumnName = XmlUtil.GetXAttributeValue(data, "columnName", true);
            this.FormattedDate = XmlUtil.GetXAttributeBoolValue(data, "formattedDate", false);
            this.Format = XmlUtil.GetXAttributeValue(data, "Format", true);
            this.Year = XmlUtil.GetXAttributeBoolValue(data, "Year", false);
            this.Quarter= XmlUtil.GetXAttributeBoolValue(data, "Quarter", false);
            this.YearQuarter = XmlUtil.GetXAttributeBoolValue(data, "yearQuarter", false);
            this.Month = XmlUtil.GetXAttributeBoolValue(data, "Month", false);
            // The enum readers are given English as the default for the three display types, and
            // Sunday for WeekStartDay.
            this.MonthDisplayType = XmlUtil.GetXAttributeEnumValue(data, "monthType", DateTimePartDisplayType.English);
            this.YearMonth = XmlUtil.GetXAttributeBoolValue(data, "yearMonth", false);
            this.YearMonthDisplayType = XmlUtil.GetXAttributeEnumValue(data, "yearMonthType", DateTimePartDisplayType.English);
            this.Day = XmlUtil.GetXAttributeBoolValue(data, "Day", false);
            this.Weekday = XmlUtil.GetXAttributeBoolValue(data, "weekday", false);
            this.WeekdayDisplayType = XmlUtil.GetXAttributeEnumValue(data, "weekdayType", DateTimePartDisplayType.English);
            this.DayOfYear = XmlUtil.GetXAttributeBoolValue(data, "dayOfYear", false);
            this.IsoWeekNumber = XmlUtil.GetXAttributeBoolValue(data, "isoWeekNumber", false);
            this.MonthStart = XmlUtil.GetXAttributeBoolValue(data, "monthStart", false);
            this.MonthEnd = XmlUtil.GetXAttributeBoolValue(data, "monthEnd", false);
            this.WeekStart = XmlUtil.GetXAttributeBoolValue(data, "weekStart", false);
            this.WeekEnd = XmlUtil.GetXAttributeBoolValue(data, "weekEnd", false);
            this.WeekStartDay = XmlUtil.GetXAttributeEnumValue(data, "weekStartDay", WeekStartDay.Sunday);
            this.Hour12 = XmlUtil.GetXAttributeBoolValue(data, "hour12", false);
            this.Hour24 = XmlUtil.GetXAttributeBoolValue(data, "hour24", false);
            this.AmPm = XmlUtil.GetXAttributeBoolValue(data, "amPm", false);
            this.Minutes = XmlUtil.GetXAttributeBoolValue(data, "Minutes", false);
            this.Seconds = XmlUtil.GetXAttributeBoolValue(data, "Seconds", false);
            this.Milliseconds = XmlUtil.GetXAttributeBoolValue(data, "Milliseconds", false);
        }

        public override XElement Save(string name)
        {
            XElement data = base.Save(name);

            // Only columnName is skipped when empty; every other attribute is written each time,
            // including an empty Format and the display types of unchecked components.
            XmlUtil.AddStringAttributeIfNotEmpty(data, "columnName", this.ColumnName);
            data.Add(XmlUtil.CreateAttribute("formattedDate", this.FormattedDate),
                     XmlUtil.CreateAttribute("Format", this.Format),
                     XmlUtil.CreateAttribute("Year", this.Year),
                     XmlUtil.CreateAttribute("Quarter", this.Quarter),
                     XmlUtil.CreateAttribute("yearQuarter", this.YearQuarter),
                     XmlUtil.CreateAttribute("Month", this.Month),
                     XmlUtil.CreateAttribute("monthType", this.MonthDisplayType),
                     XmlUtil.CreateAttribute("yearMonth", this.YearMonth),
                     XmlUtil.CreateAttribute("yearMonthType", this.YearMonthDisplayType),
                     XmlUtil.CreateAttribute("Day", this.Day),
                     XmlUtil.CreateAttribute("weekday", this.Weekday),
                     XmlUtil.CreateAttribute("weekdayType", this.WeekdayDisplayType),
                     XmlUtil.CreateAttribute("dayOfYear", this.DayOfYear),
                     XmlUtil.CreateAttribute("isoWeekNumber", this.IsoWeekNumber),
                     XmlUtil.CreateAttribute("monthStart", this.MonthStart),
                     XmlUtil.CreateAttribute("monthEnd", this.MonthEnd),
                     XmlUtil.CreateAttribute("weekStart", this.WeekStart),
                     XmlUtil.CreateAttribute("weekEnd", this.WeekEnd),
                     XmlUtil.CreateAttribute("weekStartDay", this.WeekStartDay),
                     XmlUtil.CreateAttribute("hour12", this.Hour12),
                     XmlUtil.CreateAttribute("hour24", this.Hour24),
                     XmlUtil.CreateAttribute("amPm", this.AmPm),
                     XmlUtil.CreateAttribute("Minutes", this.Minutes),
                     XmlUtil.CreateAttribute("Seconds", this.Seconds),
                     XmlUtil.CreateAttribute("Milliseconds", this.Milliseconds));
            return data;
        }

        #endregion

        #region Clone

        /// <summary>
        /// Clone&lt;T&gt; supplies the new instance, and this method then copies every property
        /// declared in this class.
        /// </summary>
        public override ActionBase Clone()
        {
            MakeDateTimeColumnsAction result = Clone<MakeDateTimeColumnsAction>();

            // Plain assignment is enough because every property is a string, a boolean or an enum,
            // so nothing mutable is shared with the original.
            result.ColumnName = this.ColumnName;
            result.FormattedDate = this.FormattedDate;
            result.Format = this.Format;
            result.Year = this.Year;
            result.Quarter = this.Quarter;
            result.YearQuarter = this.YearQuarter;
            result.Month = this.Month;
            result.MonthDisplayType = this.MonthDisplayType;
            result.YearMonth = this.YearMonth;
            result.YearMonthDisplayType = this.YearMonthDisplayType;
            result.Day = this.Day;
            result.Weekday = this.Weekday;
            result.WeekdayDisplayType = this.WeekdayDisplayType;
            result.DayOfYear = this.DayOfYear;
            result.IsoWeekNumber = this.IsoWeekNumber;
            result.MonthStart = this.MonthStart;
            result.MonthEnd = this.MonthEnd;
            result.WeekStart = this.WeekStart;
            result.WeekEnd = this.WeekEnd;
            result.WeekStartDay = this.WeekStartDay;
            result.Hour12 = this.Hour12;
            result.Hour24 = this.Hour24;
            result.AmPm = this.AmPm;
            result.Minutes = this.Minutes;
            result.Seconds = this.Seconds;
            result.Milliseconds = this.Milliseconds;

            return result;
        }

        #endregion

        #region Documentation

        /// <summary>
        /// Builds the component table first and the sentence second, because the sentence's wording
        /// depends on how many rows the table ends up with.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // A second "Format" column is needed only when a checked component has something to
            // show there: the formatted string, the three display-typed parts, or week start/end
            // with WeekStartDay.
            int columns = (this.FormattedDate || this.Month || this.YearMonth || this.Weekday || this.WeekStart || this.WeekEnd) ? 2 : 1;
            Documentation.Table table = new Documentation.Table(columns);
            // The header is row one, which the singular/plural test at the end counts.
            if (columns == 2)
                table.AddRow(new[] { "Column name", "Format" });
            else
                table.AddRow(new[] { "Column name" });

            // The formatted-date row shows the raw Format string as entered.
            if (this.FormattedDate)
                table.AddRow(new[] { ContractsUtil.ColumnName("Formatted date string"), this.Format });
            // Components without a format add a single-cell row, even when the table has two
            // columns.
            if (this.Year)
                table.AddRow(ContractsUtil.ColumnName("Year"));
            if (this.Quarter)
                table.AddRow(ContractsUtil.ColumnName("Quarter"));
            if (this.YearQuarter)
                table.AddRow(ContractsUtil.ColumnName("Year-Quarter"));
            // Month, Year-Month and Weekday rows put the description of their display type from
            // GetEnumDescription in the Format cell.
            if (this.Month)
                table.AddRow(new[] { ContractsUtil.ColumnName("Month"), this.MonthDisplayType.GetEnumDescription() });
            if (this.YearMonth)
                table.AddRow(new[] { ContractsUtil.ColumnName("Year-Month"), this.YearMonthDisplayType.GetEnumDescription() });
            if (this.Day)
                table.AddRow(ContractsUtil.ColumnName("Day"));
            if (this.Weekday)
                table.AddRow(new[] { ContractsUtil.ColumnName("Weekday"), this.WeekdayDisplayType.GetEnumDescription() });
            if (this.DayOfYear)
                table.AddRow(ContractsUtil.ColumnName("Day of year"));
            if (this.IsoWeekNumber)
                table.AddRow(ContractsUtil.ColumnName("ISO Week number"));
            if (this.MonthStart)
                table.AddRow(ContractsUtil.ColumnName("Month first day"));
            if (this.MonthEnd)
                table.AddRow(ContractsUtil.ColumnName("Month last day"));
            // Week first day and week last day both show WeekStartDay, since the week start chosen
            // there applies to both.
            if (this.WeekStart)
                table.AddRow(new[] { ContractsUtil.ColumnName("Week first day"), "Based on first day of week index: " + this.WeekStartDay.GetEnumDescription() });
            if (this.WeekEnd)
                table.AddRow(new[] { ContractsUtil.ColumnName("Week last day"), "Based on first day of week index: " + this.WeekStartDay.GetEnumDescription() });
            if (this.Hour12)
                table.AddRow(ContractsUtil.ColumnName("Hours (12h)"));
            if (this.Hour24)
                table.AddRow(ContractsUtil.ColumnName("Hours (24h)"));
            if (this.AmPm)
                table.AddRow(ContractsUtil.ColumnName("AmPm"));
            if (this.Minutes)
                table.AddRow(ContractsUtil.ColumnName("Minutes"));
            if (this.Seconds)
                table.AddRow(ContractsUtil.ColumnName("Seconds"));
            if (this.Milliseconds)
                table.AddRow(ContractsUtil.ColumnName("Milliseconds"));

            Paragraph description = step.Description;
            // Rows.Count includes the header, so 2 means exactly one component: only Year checked
            // gives the header plus one row and "Create column", while with nothing checked the
            // count is 1 and the text says "columns".
            description.AddText($"Create {(table.Rows.Count == 2 ? "column" : "columns")} containing following components from date/time column {ContractsUtil.ColumnName(this.ColumnName)}.");
            step.Items.Add(table);
        }

        #endregion
    }
}
