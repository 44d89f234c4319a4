/*
 * Holds a date that is either a literal yyyy-MM-dd string, a parameter name, or a column name
 * whose first value supplies the date, with Type telling them apart. DateValue parses and formats
 * only literal dates. GetDateValue resolves every kind against parameters and a meta dataset,
 * while ValidateProperties reports the same problems as errors. Read, Save, Clone and equality
 * treat Value and Type as the whole state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts
{
	public partial class TypifiedDate : IEquatable<TypifiedDate>
	{
		public const String FirstValueText = "first value in ";
		public const String FirstValueSpecifiedByText = "specified by the first value in ";
		/// <summary>
		/// Invariant-culture format used both to parse and to write literal dates, so stored values
		/// do not depend on the machine's culture.
		/// </summary>
		public const String DateFormat = "yyyy-MM-dd";

		public TypifiedDate()
		{
			Value = String.Empty;
		}

		public TypifiedDate(TypifiedDateType type)
		{
			Value = String.Empty;
			Type = type;
		}

		/// <summary>
		/// Unlike the two-argument constructor, this one keeps a null value as null.
		/// </summary>
		public TypifiedDate(String value)
		{
			Value = value;
		}

		public TypifiedDate(String value, TypifiedDateType type)
			: this(type)
		{
			Value = value ?? String.Empty;
		}

		#region Value

		private String _value;

		public String Value
		{
			get { return _value; }
			set { _value = value; }
		}

		#endregion

		#region Type

		private TypifiedDateType _type;

		public TypifiedDateType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		#endregion

		public DateTime? DateValue
		{
			get
			{
				DateTime date;

				// Null unless Type is Date and Value matches the format exactly; a value written
				// with slashes or with a time part yields null.
				if (Type == TypifiedDateType.Date && DateTime.TryParseExact(Value, DateFormat,
				                                                            CultureInfo.InvariantCulture,
				                                                            DateTimeStyles.None,
				                                                            out date))
				{
					return date;
				} //if

				return null;
			}

			set
			{
				// Ignored for other types; assigning null clears Value to an empty string.
				if (Type == TypifiedDateType.Date)
				{
					Value = value.HasValue
					        	? value.Value.ToString(DateFormat, CultureInfo.InvariantCulture)
					        	: String.Empty;
				} //if
			}
		}

		public void ValidateProperties(ErrorCollection res, String propertyName, Boolean isRequired,
		                               ParameterCollection parameters,
		                               MetaDataset metaDataset = null)
		{
			// A blank required value is reported once and stops all further checks.
			if (isRequired && String.IsNullOrWhiteSpace(Value))
			{
				res.AddError(new MissingPropertyValueError(propertyName));
				return;
			} //if

			if (Type == TypifiedDateType.Parameter)
			{
				var parameter = parameters.FindByName(Value);

				if (parameter == null)
				{
					res.AddError(new MissingParameterError(Value, propertyName));
					return;
				} //if

				DateTime? date = null;

				// The date is read only from a parameter evaluated as a number; any other
				// parameter leaves date null, which fails only when the value is required.
				if (parameter.IsEvaluatedNumber)
				{
					try
					{
						date = parameter.EvaluatedDateValue;
					} //try
					catch (Exception)
					{
						res.AddError(new InvalidParameterValueError(Value, propertyName));
					} //catch
				} //if

				if (isRequired && !date.HasValue)
				{
					res.AddError(new InvalidParameterValueError(Value, propertyName));
					return;
				} //if
			} //if
			else if (Type == TypifiedDateType.FirstValue)
			{
				// The column is checked only once the meta dataset has been calculated; before
				// that, a FirstValue date passes.
				if (MetaDataset.IsCalculated(metaDataset))
				{
					ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, Value);
				} //if
			} //if
		}

		public DateTime? GetDateValue(ParameterCollection parameters,
		                              MetaDataset metaDataset = null)
		{
			DateTime? res = null;

			if (Type == TypifiedDateType.Parameter)
			{
				var parameter = parameters.FindByName(Value);

				if (parameter == null)
				{
					// ValidateProperties records a missing parameter as an error, but this method
					// throws instead.
					throw new Exception("A parameter with the following name does not exist: " + Value);
				} //if

				if (parameter.IsEvaluatedNumber)
				{
					res = parameter.EvaluatedDateValue;
				} //if
			} //if
			else if (Type == TypifiedDateType.FirstValue)
			{
				res = MetaDataset.GetFirstValue(metaDataset, Value).CellToDateTime();
			} //else if
			else
			{
				// Date, and any type not matched above, fall back to parsing the literal Value.
				res = DateValue;
			} //else

			return res;
		} //GetDateValue

		public void CollectColumnNames(List<String> names)
		{
			if (Type == TypifiedDateType.FirstValue)
			{
				names.Add(Value);
			} //if
		} //CollectColumnNames

		public void CollectParameterNames(List<string> names)
		{
			if (Type == TypifiedDateType.Parameter)
			{
				names.Add(Value);
			} //if
		} //CollectParameterNames

		public Boolean HasValue
		{
			get
			{
				return
					!String.IsNullOrEmpty(Value);
			} //get
		} //HasValue

		public void Read(XElement data)
		{
			Value = data.GetXAttributeValue("Value", true, false);
			Type = data.GetXAttributeEnumValue("Type", TypifiedDateType.Date);
		}

		public XElement Save(String name)
		{
			return new XElement(name,
			                    XmlUtil.CreateAttribute("Value", Value),
			                    XmlUtil.CreateAttribute("Type", Type));
		}

		public TypifiedDate Clone()
		{
			// A shallow copy is enough because the only fields are a string and an enum.
			return (TypifiedDate) this.MemberwiseClone();
		} //Clone

		#region IEquatable<TypifiedDate> Members

		public bool Equals(TypifiedDate other)
		{
			if (other == null)
			{
				return false;
			} //if

			return
				Value == other.Value &&
				Type == other.Type;
		} //Equals

		#endregion

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var other = obj as TypifiedDate;

			return other != null && Equals(other);
		} //Equals

		public override int GetHashCode()
		{
			// A null Value hashes like an empty one, while Equals still tells the two apart.
			return (Value ?? String.Empty).GetHashCode() ^ Type.GetHashCode();
		} //GetHashCode

		public String ToString(String firstValueText = FirstValueText)
		{
			if (Type == TypifiedDateType.Date)
			{
				if (!DateValue.HasValue)
				{
					return String.Empty;
				}

				// Rendered with the current culture's short date pattern, unlike the invariant
				// format used for storage.
				return DateValue.Value.ToShortDateString();
			}

			if (Type == TypifiedDateType.FirstValue)
			{
				return firstValueText + ContractsUtil.ColumnName(Value);
			}

			return ContractsUtil.ParameterName(Value);
		} //ToString
	} //TypifiedDate
}
