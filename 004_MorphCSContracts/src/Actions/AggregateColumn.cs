/*
 * Describes one aggregate: a source column, the aggregation to apply and, for Concatenate only, a
 * separator and whether the values are distinct. It is read from and saved to XML attributes, and
 * ToString and DisplayName render it as text for descriptions and documentation.
 */
using System;
using System.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
	public class AggregateColumn : IXmlPersistable
	{
		private TextSeparatorType separator;

		private string columnName = string.Empty;

		/// <summary>
		/// The default aggregation is Sum, and IsDistinct defaults to true.
		/// </summary>
		private Aggregation aggregation = Aggregation.Sum;

		private bool isDistinct = true;

		public AggregateColumn()
		{
		}

		public AggregateColumn(string columnName, Aggregation aggregation)
		{
			ColumnName = columnName;
			Aggregation = aggregation;
		}

		public AggregateColumn(string columnName, Aggregation aggregation, TextSeparatorType separator, bool isDistinct)
		{
			ColumnName = columnName;
			Aggregation = aggregation;
			Separator = separator;
			IsDistinct = isDistinct;
		}

		public string ColumnName
		{
			get
			{
				return columnName;
			}
			set
			{
				columnName = value;
			}
		}

		public Aggregation Aggregation
		{
			get
			{
				return aggregation;
			}
			set
			{
				aggregation = value;
			}
		}

		public TextSeparatorType Separator
		{
			get
			{
				return separator;
			}
			set
			{
				separator = value;
			}
		}

		public bool IsDistinct
		{
			get
			{
				return isDistinct;
			}
			set
			{
				isDistinct = value;
			}
		}

		public void ValidateProperties(ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, dw.alr(14763528));
		}

		public virtual void Read(XElement data)
		{
			// The column attribute is read without a fallback, unlike the other attributes.
			ColumnName = data.Attribute(dw.alr(14763378)).Value;
			this.Aggregation = data.GetXAttributeEnumValue(dw.alr(14763622), Aggregation.Sum);
			// Separator and IsDistinct are read only for Concatenate; for other aggregations they
			// keep their current values.
			if (this.Aggregation == Aggregation.Concatenate)
			{
				Separator = data.GetXAttributeEnumValue(dw.alr(14763640), TextSeparatorType.Comma);
				IsDistinct = data.GetXAttributeBoolValue(dw.alr(14763592), true);
			}
		}

		public virtual XElement Save(string name)
		{
			XElement el = new XElement(name,
                XmlUtil.CreateAttribute(dw.alr(14763378), ColumnName),
                XmlUtil.CreateAttribute(dw.alr(14763622), this.Aggregation));
			// Mirrors Read: the separator and the distinct flag are written only for Concatenate.
			if (this.Aggregation == Aggregation.Concatenate)
			{
                el.Add(XmlUtil.CreateAttribute(dw.alr(14763640), Separator));
                el.Add(XmlUtil.CreateAttribute(dw.alr(14763592), IsDistinct));
			}
			return el;
		}

		public AggregateColumn Clone()
		{
			// Shallow copy; all fields are strings, enums or bools.
			return (AggregateColumn)MemberwiseClone();
		}

		public override string ToString()
		{
			string str = this.Aggregation.GetEnumDescription() + dw.alr(14763331);
			// The distinct marker and the separator are added only for Concatenate, and
			// NoSeparator leaves the separator out.
			if (this.Aggregation == Aggregation.Concatenate && IsDistinct)
			{
				str += dw.alr(14763609);
			}
			str += ContractsUtil.ColumnName(ColumnName);
			if (this.Aggregation == Aggregation.Concatenate && Separator != TextSeparatorType.NoSeparator)
			{
				str = str + dw.alr(14763700) + Separator.GetEnumDescription().ToLower() + dw.alr(14762074);
			}
			return str;
		}

		public string DisplayName
		{
			get
			{
				// Empty when no column is chosen, unlike ToString.
				if (!string.IsNullOrEmpty(ColumnName))
				{
					return this.Aggregation.GetEnumDescription() + dw.alr(14763331) + ContractsUtil.ColumnName(ColumnName);
				}
				return string.Empty;
			}
		}
	}
}
