/*
 * Generates a sequence of dates between a start and an end point. The file also defines the set of
 * calendar columns to output and the CalendarDate type that describes each end point. Each end
 * point is a fixed date, today, or a number of days counted from the other end. GetDateRange turns
 * both into concrete DateTime values using the module parameters and the first input. Validation
 * rejects the case where both ends are day counts, and GetDateRange throws on it. Cloning passes
 * the new action to each CalendarDate so that cloned end points point back at their own action.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;

using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Calendar")]
    [HelpTopic("calendar")]
    [MiniHelp("Generate a sequence of dates for specified time period.")]
    [ActionCategory("Create", "Generate")]
    [ActionCapability(ActionCapability.GenerateData)]
    public class CalendarAction : ActionBase
    {
        private CalendarDate fromDate;
        private CalendarDate toDate;
        /// <summary>
        /// A new action outputs the date as a number and as a formatted date unless the Columns
        /// element read later replaces this set.
        /// </summary>
        private CalendarColumnCollection columns = new CalendarColumnCollection() { CalendarColumn.DateAsNumber, CalendarColumn.FormattedDate };
        /// <summary>
        /// Starts at the enum's zero value; ReadOverride falls back to DMYY when the attribute is
        /// missing.
        /// </summary>
        private CalendarDateFormat dateFormat;

        public CalendarAction()
            : base(1, 1)
        {
            // Both end points are created bound to this action, so FromDate and ToDate are never
            // null unless a caller assigns null.
            FromDate = new CalendarDate(this);
            ToDate = new CalendarDate(this);
        }

        public CalendarDate FromDate
        {
            get { return fromDate; }
            set { fromDate = value; }
        }

        public CalendarDate ToDate
        {
            get { return toDate; }
            set { toDate = value; }
        }

        public CalendarColumnCollection Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        public CalendarDateFormat DateFormat
        {
            get { return dateFormat; }
            set { dateFormat = value; }
        }

        /// <summary>
        /// Maps DateFormat to a .NET custom format string; in such strings "/" is replaced by the
        /// current culture's date separator. Any format not listed yields an empty string.
        /// </summary>
        public string StringDateFormat
        {
            get
            {
                switch (DateFormat)
                {
                    case CalendarDateFormat.YYYYMMDD: return "yyyy-MM-dd";
                    case CalendarDateFormat.DMYY: return "d/M/yy";
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns an inclusive range. Concrete ends (a date or today) are resolved first, because
        /// a day count needs the other end already known. A day count N then spans N dates
        /// including that end. Problems throw here, unlike validation, which only collects errors.
        /// </summary>
        public Tuple<DateTime, DateTime> GetDateRange()
        {
            if (FromDate.Type == CalendarDateType.Days && ToDate.Type == CalendarDateType.Days)
            {
                throw new Exception("Invalid combination of start and end date types. The first can be today or any other date, the second can be today or any other date.");
            }

            // First calculate the from date part of the date range
            DateTime? fromDate = null;
            // A Days-type start leaves fromDate null here; it is filled in further down from
            // toDate.
            if (FromDate.Type == CalendarDateType.Date)
            {
                fromDate = FromDate.Date.GetDateValue(Module.Parameters, FirstInput);
                if (!fromDate.HasValue)
                {
                    throw new Exception("Cannot get the value of the from date.");
                }
            }
            else if (FromDate.Type == CalendarDateType.Today)
            {
                // Today means the local current date at midnight, taken when this method runs.
                fromDate = DateTime.Now.Date;
            }

            // Then the to date part of the date range
            DateTime? toDate = null;
            if (ToDate.Type == CalendarDateType.Date)
            {
                toDate = ToDate.Date.GetDateValue(Module.Parameters, FirstInput);
                if (!toDate.HasValue)
                {
                    throw new Exception("Cannot get the value of the to date.");
                }
            }
            else if (ToDate.Type == CalendarDateType.Today)
            {
                toDate = DateTime.Now.Date;
            }

            // Then if the user specified number of days, add the appropriate number of days to the range
            if (FromDate.Type == CalendarDateType.Days)
            {
                var days = FromDate.Days.GetIntValue(Module.Parameters, FirstInput);
                if (!days.HasValue)
                {
                    throw new Exception("Cannot get the value of the number of days.");
                }
                // Counts backwards so that the end date is included: with 7 days, fromDate =
                // toDate.AddDays(-6), giving 7 dates. The 1–10000 range is checked by validation,
                // not here.
                fromDate = toDate.Value.AddDays(-(days.Value - 1));
            }
            else if (ToDate.Type == CalendarDateType.Days)
            {
                var days = ToDate.Days.GetIntValue(Module.Parameters, FirstInput);
                if (!days.HasValue)
                {
                    throw new Exception("Cannot get the value of the number of days.");
                }
                // With 3 days, toDate = fromDate.AddDays(2), so the range is fromDate, +1 and +2.
                toDate = fromDate.Value.AddDays(days.Value - 1);
            }
            return new Tuple<DateTime, DateTime>(fromDate.Value, toDate.Value);
        }

        /// <summary>
        /// Both end points are validated against the module parameters and the first input, with
        /// labels for their date and day-count checks. The two further rules are added as separate
        /// messages rather than thrown.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            FromDate.ValidateProperties(res, Module.Parameters, FirstInput, "Specified start date", "A valid start date must be specified for the calendar action.");
            ToDate.ValidateProperties(res, Module.Parameters, FirstInput, "Specified end date", "A valid end date must be specified for the calendar action.");
            if (FromDate.Type == CalendarDateType.Days && ToDate.Type == CalendarDateType.Days)
            {
                res.Add("Specifying number of days is supported only for one of the start and end dates (either start date or end date can be the number of days).");
            }
            if (!Columns.Any())
            {
                res.Add("At least one of the calendar properties must be specified for the calendar action.");
            }
        }

        public override string Description
        {
            get
            {
                if (!ArePropertiesValid)
                {
                    return null;
                }
                var res = "generating calendar ";
                // The three branches cover: neither end is a day count, the end is a count
                // (counted forwards), or the start is a count (counted backwards).
                if (FromDate.Type != CalendarDateType.Days && ToDate.Type != CalendarDateType.Days)
                {
                    res += "from ";
                    if (FromDate.Type == CalendarDateType.Date)
                    {
                        res += "\"" + FromDate.Date.ToString() + "\"";
                    }
                    else
                    {
                        res += TypifiedDate.Today;
                    }
                    res += " to ";
                    if (ToDate.Type == CalendarDateType.Date)
                    {
                        res += "\"" + ToDate.Date.ToString() + "\"";
                    }
                    else
                    {
                        res += TypifiedDate.Today;
                    }
                }
                else if (ToDate.Type == CalendarDateType.Days)
                {
                    res += ToDate.Days.ToQuantityString("day", "days") + " starting from ";
                    if (FromDate.Type == CalendarDateType.Date)
                    {
                        res += "\"" + FromDate.Date.ToString() + "\"";
                    }
                    else
                    {
                        res += TypifiedDate.Today;
                    }
                }
                else if (FromDate.Type == CalendarDateType.Days)
                {
                    // The start-count branch is described as N days "before" the end date,
                    // matching the backward counting in GetDateRange.
                    res += FromDate.Days.ToQuantityString("day", "days") + " before ";
                    if (ToDate.Type == CalendarDateType.Date)
                    {
                        res += "\"" + ToDate.Date.ToString() + "\"";
                    }
                    else
                    {
                        res += TypifiedDate.Today;
                    }
                }
                return res;
            }
        }

        public override void CollectParameterNames()
        {
            FromDate.CollectParameterNames(RefParameterNames);
            ToDate.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Besides any columns referenced by the end points, the descriptions of the selected
        /// calendar columns are registered.
        /// </summary>
        public override void CollectColumnNames()
        {
            FromDate.CollectColumnNames(RefColumnNames);
            ToDate.CollectColumnNames(RefColumnNames);
            CollectColumnNames(Columns.Descriptions);
        }

        public override void ReadOverride(XElement data)
        {
            FromDate.Read(data.Element("FromDate"));
            ToDate.Read(data.Element("ToDate"));
            Columns.Read(data.Element("Columns"));
            // DateFormat is an attribute while the other settings are child elements; Save writes
            // the same mix.
            DateFormat = data.GetXAttributeEnumValue<CalendarDateFormat>("DateFormat", CalendarDateFormat.DMYY);
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            res.Add(FromDate.Save("FromDate"));
            res.Add(ToDate.Save("ToDate"));
            res.Add(Columns.Save("Columns"));
            res.Add(XmlUtil.CreateAttribute("DateFormat", DateFormat));
            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<CalendarAction>();
            // Passing res rebinds the cloned end points to the new action instead of the original.
            res.FromDate = FromDate.Clone(res);
            res.ToDate = ToDate.Clone(res);
            res.Columns = Columns.Clone();
            res.DateFormat = DateFormat;
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText(Description);
            step.Description.AddText("in");
            step.Items.Add(new Paragraph("Resulting calendar will have these attributes:"));
            step.Items.Add(new List(ListType.Unordered, Columns.ToColumnNames()));
            // The format note appears only when FormattedDate is selected. It uses the enum's
            // description, not StringDateFormat.
            if (Columns.Contains(CalendarColumn.FormattedDate))
            {
                step.Items.Add(new Paragraph("\"Formatted date\" has the format " + dateFormat.GetEnumDescription()));
            }
        }
    }

    /// <summary>
    /// Holds the selected calendar columns; Clone copies the enum values into a new collection, so
    /// the copy can be changed on its own.
    /// </summary>
    public class CalendarColumnCollection : EnumCollection<CalendarColumn>
    {
        public CalendarColumnCollection()
        {
        }

        public CalendarColumnCollection(IEnumerable<CalendarColumn> items)
        {
            AddRange(items);
        }

        public CalendarColumnCollection Clone()
        {
            return new CalendarColumnCollection(this);
        }
    }

    /// <summary>
    /// One end of the calendar range. It holds both a date and a day count, but only the one chosen
    /// by Type is collected, validated and read. A Today end uses neither.
    /// </summary>
    public class CalendarDate
    {
        /// <summary>
        /// Set only by the constructor and exposed read-only through Action.
        /// </summary>
        private ActionBase action;
        private CalendarDateType type;
        private TypifiedDate date = new TypifiedDate();
        /// <summary>
        /// The day count starts at 1, which spans a single date.
        /// </summary>
        private TypifiedNumber days = new TypifiedNumber(1);
        public CalendarDate(ActionBase action)
        {
            SetAction(action);
        }

        public ActionBase Action
        {
            get { return action; }
        }

        private void SetAction(ActionBase a) 
        {
            action = a;
        }

        public CalendarDateType Type
        {
            get { return type; }
            set { type = value; }
        }

        public TypifiedDate Date
        {
            get { return date; }
            set { date = value; }
        }

        public TypifiedNumber Days
        {
            get { return days; }
            set { days = value; }
        }

        /// <summary>
        /// A Today end contributes no parameter names.
        /// </summary>
        public void CollectParameterNames(List<string> refParameterNames)
        {
            if (Type == CalendarDateType.Date)
            {
                Date.CollectParameterNames(refParameterNames);
            }
            else if (Type == CalendarDateType.Days)
            {
                Days.CollectParameterNames(refParameterNames);
            }
        }

        public void CollectColumnNames(List<string> refColumnNames)
        {
            if (Type == CalendarDateType.Date)
            {
                Date.CollectColumnNames(refColumnNames);
            }
            else if (Type == CalendarDateType.Days)
            {
                Days.CollectColumnNames(refColumnNames);
            }
        }

        /// <summary>
        /// A day count must lie between 1 and 10000. dateName labels date errors and daysName
        /// labels day-count errors; a Today end is not checked.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, Morph.CSContracts.Parameters.ParameterCollection parameters, MetaDataset metaDataset, string dateName, string daysName)
        {
            int daysMin = 1;
            int daysMax = 10000;
            if (Type == CalendarDateType.Date)
            {
                Date.ValidateProperties(res, dateName, true, parameters);
            }
            else if (Type == CalendarDateType.Days)
            {
                Days.ValidateProperties(res, daysName, true,
                    parameters, metaDataset, daysMin, daysMax, false, null, null, null);
            }

        }

        public void Read(XElement data)
        {
            // A missing DateType attribute gives a fixed-date end.
            Type = data.GetXAttributeEnumValue<CalendarDateType>("DateType", CalendarDateType.Date);
            if (Type == CalendarDateType.Date)
            {
                Date.Read(data.Element("Date"));
            }
            else
            {
                // Any type other than Date, including Today, reads the Days element; Save writes
                // the same element, so a Today end still keeps its day count.
                Days.Read(data.Element("Days"));
            }
        }

        public XElement Save(string name)
        {
            var res = new XElement(name, XmlUtil.CreateAttribute("DateType", Type));
            if (Type == CalendarDateType.Date)
            {
                res.Add(Date.Save("Date"));
            }
            else
            {
                res.Add(Days.Save("Days"));
            }
            return res;
        }

        public CalendarDate Clone(ActionBase action)
        {
            // Both sub-values are cloned whatever the Type, so switching Type on the copy keeps
            // the values of the other kind.
            return new CalendarDate(action) { Type = Type, Date = Date.Clone(), Days = Days.Clone() };
        }
    }

}
