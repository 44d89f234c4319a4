/*
 * Models the settings of a cross table: metrics that pair a column with an aggregation and colour
 * gradient, and the row-dimension columns with their widths. Each item type reads and writes
 * itself as XML attributes, validates against an optional dataset and clones itself. Its
 * collection runs item validation first, then checks for duplicates. The row-column collection
 * also keeps display order, with insert and move helpers that take a target index. Two comparers
 * set equality for each item type.
 */
using Morph.CSContracts.Util;
using static Morph.DataServices.CrossTable;
using Morph.CSContracts.Errors;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.CrossTables {
	public class CrossTableMetric: IXmlPersistable {
		public CrossTableMetric() {
		}

		public CrossTableMetric(string columnName) {
			ColumnName = columnName;
		}

		string _columnName = string.Empty;

		/// <summary>
		/// Full column name (including RowSource name)
		/// </summary>
		public string ColumnName { get => _columnName; set => _columnName = value; }

		PivotAggregation _aggregation;

		/// <summary>
		/// Agregation
		/// </summary>
		public PivotAggregation Aggregation {
			get => _aggregation;
			set => _aggregation = value;
		}
		bool _isMissing;

		/// <summary>
		/// Indicates that the column is missing in the dataset.
		/// </summary>
		public bool IsMissing {
			get => _isMissing;
			set => _isMissing = value;
		}

		Morph.FSContracts.ColorGradient _bckgradient = new Morph.FSContracts.ColorGradient();
		/// <summary>
		/// Color gradient for cell background
		/// </summary>
		public Morph.FSContracts.ColorGradient BackgroundGradient { get => _bckgradient; set => _bckgradient = value; }


		/// <summary>
		/// Checks that a column name is set, and checks it exists only when a dataset is passed;
		/// problems go into res instead of being thrown.
		/// </summary>
		public void ValidateProperties(ErrorCollection res, Morph.FSContracts.IDataset ds) {
			ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Statistic");

			//validate column existence
			if (ds != null)
				ValidationUtil.ValidateColumnExistence(res, ds, ColumnName);
		}

		public void Read(XElement data) {
			this.ColumnName = XmlUtil.GetXAttributeValue(data, "Name");
			// A missing Aggregation attribute falls back to Sum.
			this.Aggregation = XmlUtil.GetXAttributeEnumValue(data, "Aggregation", PivotAggregation.Sum);

			// When no gradient element is present, the default gradient from the field initializer
			// is kept.
			if (data.Element("BackgroundGradient") != null) {
				BackgroundGradient = ColorGradientHelper.Read(data.Element("BackgroundGradient"));
			}
		}

		public XElement Save(string name) {
			var r = new XElement(name,
				XmlUtil.CreateAttribute("Name", this.ColumnName),
				XmlUtil.CreateAttribute("Aggregation", this.Aggregation)
			);

			// Empty gradients are not written, so reading the saved element back keeps the default
			// gradient.
			if (BackgroundGradient != null && !ColorGradientHelper.IsEmpty(BackgroundGradient)) {
				r.Add(ColorGradientHelper.Save(BackgroundGradient, "BackgroundGradient"));
			}

			return r;
		}

		/// <summary>
		/// GradientInfo is never read or saved as XML, but Clone still copies it, passing Max
		/// before Min to the constructor; the gradient is deep-copied through ColorGradientHelper.
		/// </summary>
		public CrossTableMetric Clone() {
			return new CrossTableMetric() {
				ColumnName = this.ColumnName,
				Aggregation = this.Aggregation,
				BackgroundGradient = ColorGradientHelper.Clone(this.BackgroundGradient),
				GradientInfo = this.GradientInfo == null ? null : new GradientInfo(this.GradientInfo.Max, this.GradientInfo.Min)
			};            
		}

		/// <summary>
		/// Display name for list with aggregation
		/// </summary>
		public string ListDisplayName {
			get {
				// For column "Amount" this gives "Amount - " followed by the aggregation's enum
				// description and " [ ]"; an unset column gives an empty string.
				if (!string.IsNullOrEmpty(ColumnName)) {
					return ColumnName + " - " + EnumUtil.GetEnumDescription(Aggregation) + " [ ]";
				} else {
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Display name for cross tab result with aggregation
		/// </summary>
		public string DisplayName {
			get {
				if (!string.IsNullOrEmpty(ColumnName)) {
					return EnumUtil.GetEnumDescription(Aggregation) + " of " + ContractsUtil.ColumnName(ColumnName);
				} else {
					return string.Empty;
				}
			}
		}

		public override string ToString() {    //For binding of combo box
			return ListDisplayName;
		}

		GradientInfo _gradientInfo = null;

		public GradientInfo GradientInfo { get => _gradientInfo; set => _gradientInfo = value; }

		public decimal? GradientMinValue {
			get {
				// Returns null when GradientInfo is unset or its F# option Min is None, so callers
				// get a nullable decimal instead of an option.
				if (GradientInfo is object && Morph.FSContracts.OptionExt.IsSome(GradientInfo.Min)) {
					return GradientInfo.Min.Value;
				} else {
					return null;
				}
			}
		}

		public decimal? GradientMaxValue {
			get {
				if (GradientInfo is object && Morph.FSContracts.OptionExt.IsSome(GradientInfo.Max)) {
					return GradientInfo.Max.Value;
				} else {
					return null;
				}
			}
		}
	}

	public class CrossTableMetricCollection: XmlPersistableCollection<CrossTableMetric> {
		protected override string ElementName => "Value";

		public CrossTableMetricCollection() {
		}

		public CrossTableMetricCollection(IEnumerable<CrossTableMetric> items) {
			AddRange(items);
		}

		/// <summary>
		/// Each metric adds its own errors first; then one message lists one entry per duplicated
		/// column and aggregation pair, singular "statistic" for one pair.
		/// </summary>
		public void ValidateProperties(ErrorCollection res, Morph.FSContracts.IDataset ds) {
			foreach (var metric in this) {
				metric.ValidateProperties(res, ds);
			}

			var nameDups = GetDuplicates();
			if (nameDups.Any()) {
				var msg = string.Format("Duplicate {0}: {1}", nameDups.Count == 1 ? "statistic" : "statistics", nameDups.ToCommaDelimitedString());
				res.Add(msg);
			}
		}


		/// <summary>
		/// Matches on both column and aggregation and removes only the first match.
		/// </summary>
		public void Remove(string columnName, PivotAggregation aggregation) {
			var v = this.FirstOrDefault(r => r.ColumnName == columnName && r.Aggregation == aggregation);
			if (v != null) {
				this.Remove(v);
			}
		}

		/// <summary>
		/// Returns -1 when no metric has this column and aggregation.
		/// </summary>
		public int IndexOf(string columnName, PivotAggregation aggregation) {
			var v = this.FirstOrDefault(r => r.ColumnName == columnName && r.Aggregation == aggregation);
			return v == null ? -1 : IndexOf(v);
		}


		public CrossTableMetricCollection Clone() {
			return new CrossTableMetricCollection(this.Select(r => r.Clone()));
		}

		/// <summary>
		/// Returns object with duplicate entries
		/// </summary>
		/// <returns></returns>
		public CrossTableMetricCollection GetDuplicates() {
			// The same column with different aggregations is not a duplicate; for [A Sum, A Sum, A
			// Count] the result is [A Sum], one item per repeated pair.
			return new CrossTableMetricCollection(this.GroupBy(r => (r.ColumnName, r.Aggregation)).Where(g => g.Count() > 1).Select(r => r.First()));
		}
	}

	public class CrossTableMetricComparer : IEqualityComparer<CrossTableMetric> {
		/// <summary>
		/// Two nulls are not equal. Equality also compares gradients, but the hash uses only column
		/// and aggregation, so equal metrics still hash alike.
		/// </summary>
		public bool Equals(CrossTableMetric x, CrossTableMetric y) {
			return x is object && y is object && x.ColumnName == y.ColumnName && x.Aggregation == y.Aggregation && ColorGradientHelper.AreEqual(x.BackgroundGradient, y.BackgroundGradient);
		}

		public int GetHashCode(CrossTableMetric obj) => (obj.ColumnName ?? string.Empty).GetHashCode() ^ obj.Aggregation.GetHashCode();
	}

	public class CrossTableRowsColumn: IXmlPersistable {
		public const int DefaultWidth = 80;

		public CrossTableRowsColumn() {
		}

		public CrossTableRowsColumn(string name) {
			this.Name = name;
		}

		string _name = string.Empty;
		/// <summary>
		/// Column name
		/// </summary>
		public string Name { get => _name; set => _name = value; }

		int _width = DefaultWidth;
		/// <summary>
		/// Width used by cross table screeen
		/// </summary>
		public int Width { get => _width; set => _width = value; }

		public void ValidateProperties(ErrorCollection res, Morph.FSContracts.IDataset ds) {
			ValidationUtil.ValidateRequiredStringProperty(res, Name, "Name");

			//validate column existence
			if (ds != null)
				ValidationUtil.ValidateColumnExistence(res, ds, Name);
		}

		/// <summary>
		/// The Name attribute must be present, since its Value is read directly; a missing Width
		/// becomes DefaultWidth (80).
		/// </summary>
		public void Read(XElement data) {
			Name = data.Attribute("Name").Value;
			Width = XmlUtil.GetXAttributeIntValue(data, "Width", DefaultWidth);
		}

		public XElement Save(string name) {
			return new XElement(name,
				XmlUtil.CreateAttribute("Name", this.Name),
				XmlUtil.CreateAttribute("Width", this.Width)
			);
		}

		public CrossTableRowsColumn Clone() {
			// A shallow copy is enough because the only fields are a string and an int.
			return (CrossTableRowsColumn) this.MemberwiseClone();
		}

		public override string ToString() {
			return this.Name;
		}
	}

	/// <summary>
	/// Represent collection of columns that form dimensions of cross table rows
	/// </summary>
	public class CrossTableRowsColumnCollection: XmlPersistableCollection<CrossTableRowsColumn> {
		protected override string ElementName => "Column";

		public CrossTableRowsColumnCollection() {
		}

		public CrossTableRowsColumnCollection(IEnumerable<CrossTableRowsColumn> items) {
			AddRange(items);
		}

		/// <summary>
		/// Per-column checks come first, then one duplicate-name check over all names.
		/// </summary>
		public void ValidateProperties(ErrorCollection res, Morph.FSContracts.IDataset ds) {
			foreach (var column in this) {
				column.ValidateProperties(res, ds);
			}

			//validate duplicate names
			ValidationUtil.ValidateDuplicateNames(res, Names, "Column");
		}

		public bool Contains(string name) => this.Any(r => r.Name == name);

		/// <summary>
		/// Adds new column
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public CrossTableRowsColumn Add(string name) {
			var c = new CrossTableRowsColumn(name);
			Add(c);
			return c;
		}

		/// <summary>
		/// Removes provided name from collection
		/// </summary>
		/// <param name="name"></param>
		/// <returns>false, if item has not been found</returns>
		public bool Remove(string name) {
			// SingleOrDefault throws if more than one column has this name, so names are expected
			// to be unique.
			var c = this.SingleOrDefault(r => r.Name == name);
			if (c != null) {
				Remove(c);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds list of new columns
		/// </summary>
		/// <param name="names"></param>
		/// <returns></returns>
		public List<CrossTableRowsColumn> InsertRange(IEnumerable<string> names, int index) {
			// The new columns are built first and returned, so callers get the created objects. An
			// index of -1 or past the end appends them. Any other index inserts them in order:
			// inserting [X, Y] at 1 into [A, B, C] gives [A, X, Y, B, C].
			var r = names.Select(r => new CrossTableRowsColumn(r)).ToList();
			if (index == -1 || index >= Count) {
				AddRange(r);
			} else {
				foreach (var c in r) {
					Insert(index, c);
					index++;
				}
			}
			return r;
		}

		/// <summary>
		/// Adds new column
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public CrossTableRowsColumn Insert(string name, int index) {
			var c = new CrossTableRowsColumn(name);
			// Only -1 means append here; other indexes go straight to Insert.
			if (index == -1) {
				Add(c);
			} else {
				Insert(index, c);
			}
			return c;
		}

		/// <summary>
		/// Changes column index 
		/// </summary>
		public bool ChangeIndex(string name, int newIndex) {
			var c = this.SingleOrDefault(r => r.Name == name);
			if (c != null) {
				// The column is removed before the index is applied, so newIndex counts positions
				// among the remaining columns. A negative index is clamped to 0, and one at or
				// past the end appends. Moving A to 2 in [A, B, C] gives [B, C, A].
				Remove(c);
				if (newIndex < 0)
					newIndex = 0;

				if (newIndex < Count) {
					Insert(newIndex, c);
				} else {
					Add(c);
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns list of column names
		/// </summary>
		public IEnumerable<string> Names => this.Select(r => r.Name);

		public CrossTableRowsColumnCollection Clone() {
			return new CrossTableRowsColumnCollection(this.Select(r => r.Clone()));
		}
	}

	public class CrossTableRowsColumnComparer : IEqualityComparer<CrossTableRowsColumn> {
		public bool Equals(CrossTableRowsColumn x, CrossTableRowsColumn y) {
			return x is object && y is object && x.Name == y.Name;
		}

		public int GetHashCode(CrossTableRowsColumn obj) => (obj.Name ?? string.Empty).GetHashCode();
	}
}
