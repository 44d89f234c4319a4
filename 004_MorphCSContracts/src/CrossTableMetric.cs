/*
 * Models a cross-tabulation measure as a column name paired with a PivotAggregation, along with a
 * collection of such measures and an equality comparer. A single metric checks that its column is
 * set, saves ColumnName and Aggregation as XML attributes and builds display strings from the
 * aggregation's enum description. The collection is validated as a whole: it needs at least one
 * measure, validates each one, and flags any column and aggregation pair that appears more than
 * once. Both the collection's duplicate grouping and the comparer count two metrics as equal when
 * ColumnName and Aggregation match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts
{
    public class CrossTableMetric : IXmlPersistable
    {
        private PivotAggregation aggregation;
        private bool isMissing = false;
        private string columnName = string.Empty;

        public CrossTableMetric()
        {
        }

        public CrossTableMetric(string columnName)
        {
            this.ColumnName = columnName;
        }

        /// <summary>
        /// Gets or sets metric column name
        /// </summary>
        public string ColumnName
        {
            get { return this.columnName; }
            set { this.columnName = value; }
        }

        /// <summary>
        /// gets or sets a value indicating metric function
        /// </summary>
        public PivotAggregation Aggregation
        {
            get { return this.aggregation; }
            set { this.aggregation = value; }
        }

        /// <summary>
        /// IsMissing is neither read nor saved by Read and Save. It carries over to a clone only
        /// through the memberwise copy.
        /// </summary>
        public bool IsMissing
        {
            get { return isMissing; }
            set { isMissing = value; }
        }

        public void ValidateProperties(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, "Column", false);
        }

        public void Read(XElement data)
        {
            this.ColumnName = data.GetXAttributeValue("ColumnName", true);
            this.Aggregation = data.GetXAttributeEnumValue<PivotAggregation>("Aggregation", PivotAggregation.Sum);
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("ColumnName", this.ColumnName),
                new XAttribute("Aggregation", this.Aggregation));
        }

        public CrossTableMetric Clone()
        {
            // A memberwise copy is enough because every field is a string or a value type, so the
            // clone shares nothing that can be changed in place.
            return (CrossTableMetric)this.MemberwiseClone();
        }

        public string ListDisplayName
        {
            get
            {
                // Example: column Price with an aggregation whose description is Sum gives "Price
                // (Sum)". A null or empty column name gives an empty string.
                if (!string.IsNullOrEmpty(this.ColumnName))
                    return this.ColumnName + " (" + this.Aggregation.GetEnumDescription() + ")";
                else
                    return string.Empty;
            }
        }

        public string DisplayName
        {
            get
            {
                // Puts the aggregation first and formats the column through
                // ContractsUtil.ColumnName, while ListDisplayName shows the raw name.
                if (!string.IsNullOrEmpty(this.ColumnName))
                    return this.Aggregation.GetEnumDescription() + " " + ContractsUtil.ColumnName(this.ColumnName);
                return string.Empty;
            }
        }

        public override string ToString()
        {
            return this.ListDisplayName;
        }
    }

    public class CrossTableMetricCollection : XmlPersistableCollection<CrossTableMetric>
    {
        public CrossTableMetricCollection()
            : base()
        { }

        public CrossTableMetricCollection(IEnumerable<CrossTableMetric> items)
            : this()
        {
            this.AddRange(items);
        }

        protected override string ElementName
        {
            get { return "CrossTableMetrics"; }
        }

        public void ValidateProperties(ErrorCollection res)
        {
            if (!this.Any())
                res.Add("Add at least one measure to calculate");
            foreach (CrossTableMetric metric in this)
                metric.ValidateProperties(res);
            // Example: the metrics Price/Sum, Price/Sum and Qty/Sum yield one duplicate, so the
            // message uses the singular "metric".
            var duplicates = this.GetDuplicates();
            if (duplicates.Any())
            {
                var message = string.Format("Remove duplicated {0} and {1}.", duplicates.Count == 1 ? "metric" : "metrics", duplicates.ToCommaDelimitedString());
                res.Add(message);
            }
        }

        public void RemoveFirst(string columnName)
        {
            // Matches by ColumnName only, ignoring Aggregation, and removes just the first match.
            // When nothing matches, the collection is left unchanged.
            var findColumn = this.FirstOrDefault(n => n.ColumnName == columnName);
            if (findColumn != null)
                this.Remove(findColumn);
        }

        public int FirstIndexOf(string columnName)
        {
            var findColumn = this.FirstOrDefault(n => n.ColumnName == columnName);
            if (findColumn != null)
                return this.IndexOf(findColumn);
            return -1;
        }

        new public CrossTableMetricCollection Clone()
        {
            // Each metric is cloned, so the new collection holds separate metric objects.
            return new CrossTableMetricCollection(this.Select(metric => metric.Clone()));
        }

        public CrossTableMetricCollection GetDuplicates()
        {
            // Groups by an anonymous type, whose equality compares ColumnName and Aggregation by
            // value. It keeps the first metric of each group with more than one member, so three
            // equal metrics still yield one entry.
            return new CrossTableMetricCollection(this.GroupBy(metric => new { metric.ColumnName, metric.Aggregation }).
                Where(metric => metric.Count() > 1).
                Select(metric => metric.First()));
        }
    }

    /// <summary>
    /// Compares metrics for duplicates. Used to identify metrics that cannot be used for cross tabulation
    /// </summary>
    public class CrossTableMetricComparer : IEqualityComparer<CrossTableMetric>
    {
        public bool Equals(CrossTableMetric x, CrossTableMetric y)
        {
            // Two null arguments compare as unequal, because both must be non-null.
            return x != null
               && y != null
               && x.ColumnName == y.ColumnName
               && x.Aggregation == y.Aggregation;
        }

        public int GetHashCode(CrossTableMetric obj)
        {
            // A null ColumnName hashes like an empty string. This keeps hashing consistent with
            // Equals, which treats two null names as equal.
            return (obj.ColumnName ?? string.Empty).GetHashCode() ^ obj.Aggregation.GetHashCode();
        }
    }
}
