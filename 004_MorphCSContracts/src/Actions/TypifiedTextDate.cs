using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts
{
	/// <summary>
	/// A comparison value given as literal text, as a date (stored in TypifiedDate.DateFormat), as a
	/// parameter name, or as a column name whose first value is used; Type decides how Value is
	/// read. The filters of the OData and ServiceNow imports use it.
	/// </summary>
	public class TypifiedTextDate : IXmlPersistable, IEquatable<TypifiedTextDate>
	{
		public TypifiedTextDate(TypifiedTextDateType type)
		{
			Value = String.Empty;
			Type = type;
		}

		public TypifiedTextDate(String value, TypifiedTextDateType type)
			: this(type)
		{
			Value = value ?? String.Empty;
		}

		public String Value { get; set; }

		public TypifiedTextDateType Type { get; set; }

		public Boolean HasValue => !String.IsNullOrEmpty(Value);

		/// <summary>
		/// The date of a Date value, kept in Value as TypifiedDate.DateFormat text (as TypifiedDate
		/// keeps it): null for another type or text that is no such date; setting it is ignored
		/// unless Type is Date, and null clears the text.
		/// </summary>
		public DateTime? DateValue
		{
			get
			{
				DateTime date;
				if (Type == TypifiedTextDateType.Date && DateTime.TryParseExact(Value, TypifiedDate.DateFormat,
				                                                                CultureInfo.InvariantCulture,
				                                                                DateTimeStyles.None, out date))
				{
					return date;
				}
				return null;
			}
			set
			{
				if (Type == TypifiedTextDateType.Date)
				{
					Value = value.HasValue ? value.Value.ToString(TypifiedDate.DateFormat, CultureInfo.InvariantCulture) : String.Empty;
				}
			}
		}

		/// <summary>
		/// The text the value stands for: the literal text or date text as stored, the parameter's
		/// evaluated value as text, or the first cell of the column (the action's first input) as
		/// text. Throws for an unknown parameter.
		/// </summary>
		public String GetTextDateValue(Actions.ActionBase action)
		{
			switch (Type)
			{
				case TypifiedTextDateType.Parameter:
					{
						ParameterBase param = action.Module.Parameters?.FindByName(Value);
						if (param == null)
						{
							throw new Exception("Parameter " + Value + " is not defined.");
						}
						return param.IsEvaluatedText ? param.EvaluatedTextValue : param.EvaluatedValueToString();
					}
				case TypifiedTextDateType.FirstValue:
					{
						Cell cell = MetaDataset.GetFirstValue(action.FirstInput, Value);
						return cell.IsNothing ? String.Empty : cell.ToString();
					}
				default:
					return Value;
			}
		}

		/// <summary>
		/// Reports a missing required value, an unknown parameter, and (once the input is
		/// calculated) a missing column.
		/// </summary>
		public void ValidateProperties(ErrorCollection res, String propertyName, Boolean isRequired,
		                               ParameterCollection parameters, MetaDataset metaDataset = null)
		{
			if (String.IsNullOrWhiteSpace(Value))
			{
				if (isRequired || Type == TypifiedTextDateType.Parameter || Type == TypifiedTextDateType.FirstValue)
				{
					res.AddError(new MissingPropertyValueError(propertyName));
				}
				return;
			}

			if (Type == TypifiedTextDateType.Parameter)
			{
				if (parameters == null || parameters.FindByName(Value) == null)
				{
					res.AddError(new MissingParameterError(Value, propertyName));
				}
			}
			else if (Type == TypifiedTextDateType.FirstValue)
			{
				if (MetaDataset.IsCalculated(metaDataset))
				{
					ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, Value);
				}
			}
		}

		public void CollectParameterNames(List<String> names)
		{
			if (Type == TypifiedTextDateType.Parameter)
			{
				names.Add(Value);
			}
		}

		public void CollectColumnNames(List<String> names)
		{
			if (Type == TypifiedTextDateType.FirstValue)
			{
				names.Add(Value);
			}
		}

		public void Read(XElement data)
		{
			Value = data.GetXAttributeValue("Value", true, false);
			Type = data.GetXAttributeEnumValue("Type", TypifiedTextDateType.Text);
		}

		public XElement Save(String name)
		{
			return new XElement(name,
			                    XmlUtil.CreateAttribute("Value", Value),
			                    XmlUtil.CreateAttribute("Type", Type));
		}

		public TypifiedTextDate Clone()
		{
			// A shallow copy is enough because the fields are a string and an enum.
			return (TypifiedTextDate)MemberwiseClone();
		}

		public bool Equals(TypifiedTextDate other)
		{
			return other != null && Value == other.Value && Type == other.Type;
		}

		public override bool Equals(object obj) => Equals(obj as TypifiedTextDate);

		public override int GetHashCode() => (Value ?? String.Empty).GetHashCode() ^ Type.GetHashCode();

		public override String ToString()
		{
			switch (Type)
			{
				case TypifiedTextDateType.Parameter:
					return ContractsUtil.ParameterName(Value);
				case TypifiedTextDateType.FirstValue:
					return TypifiedDate.FirstValueText + ContractsUtil.ColumnName(Value);
				default:
					return Value;
			}
		}
	}
}
