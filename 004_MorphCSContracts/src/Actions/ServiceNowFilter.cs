/*
 * Models one condition of a ServiceNow encoded query and turns it into a query fragment. A filter
 * is either simple, built from SelectedField, Condition and ComparisonValue, or custom, taken from
 * CustomFilterConditionText. FilterType decides which path ValidateProperties and GetQueryPart
 * follow. GetQueryPart starts each fragment with the joiner chosen by FilterOperator, so fragments
 * from several filters can be concatenated in order. Read and Save persist the state as XML
 * attributes and child elements, and leave out enum attributes that hold their defaults of Equals,
 * And and SimpleFilter.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
namespace Morph.CSContracts.Actions
{
	public class ServiceNowFilter : IXmlPersistable
	{
		private ServiceNowFilterComparisonOperator comparisonOperator;
		private ServiceNowFilterType filterType;
		/// <summary>
		/// Defaults to And, the same value Read falls back to and Save omits.
		/// </summary>
		private ServiceNowFilterOperator filterOperator = ServiceNowFilterOperator.And;
		private List<string> fields = new List<string>();
		private string selectedField = string.Empty;
		private TypifiedText customFilterConditionText = new TypifiedText(TypifiedTextType.Text);
		private TypifiedTextDate comparisonValue = new TypifiedTextDate(TypifiedTextDateType.Text);
		/// <summary>
		/// Maps every comparison operator to the token written between field name and value; an
		/// operator missing from this table makes GetSimpleFilterQueryPart throw.
		/// </summary>
		private static readonly Dictionary<ServiceNowFilterComparisonOperator, string> ComparisonOperatorSymbols = new Dictionary<ServiceNowFilterComparisonOperator, string>
		{
			{
				ServiceNowFilterComparisonOperator.Equals,
				"="
			},
			{
				ServiceNowFilterComparisonOperator.NotEquals,
				"!="
			},
			{
				ServiceNowFilterComparisonOperator.GreaterThan,
				"\u003E"
			},
			{
				ServiceNowFilterComparisonOperator.GreaterThanOrEqual,
				"\u003E="
			},
			{
				ServiceNowFilterComparisonOperator.LessThan,
				"\u003C"
			},
			{
				ServiceNowFilterComparisonOperator.LessThanOrEqual,
				"\u003C="
			},
			{
				ServiceNowFilterComparisonOperator.Contains,
				"LIKE"
			},
			{
				ServiceNowFilterComparisonOperator.DoesNotContain,
				"NOT LIKE"
			},
			{
				ServiceNowFilterComparisonOperator.StartsWith,
				"STARTSWITH"
			},
			{
				ServiceNowFilterComparisonOperator.EndsWith,
				"ENDSWITH"
			},
			{
				ServiceNowFilterComparisonOperator.IsEmpty,
				"ISEMPTY"
			},
			{
				ServiceNowFilterComparisonOperator.IsNotEmpty,
				"ISNOTEMPTY"
			}
		};
		public ServiceNowFilterComparisonOperator Condition
		{
			get
			{
				return comparisonOperator;
			}
			set
			{
				comparisonOperator = value;
			}
		}
		public ServiceNowFilterOperator FilterOperator
		{
			get
			{
				return filterOperator;
			}
			set
			{
				filterOperator = value;
			}
		}
		/// <summary>
		/// Not read or written by Read and Save, and shared rather than copied by Clone.
		/// </summary>
		public List<string> Fields
		{
			get
			{
				return fields;
			}
			set
			{
				fields = value;
			}
		}
		public string SelectedField
		{
			get
			{
				return selectedField;
			}
			set
			{
				selectedField = value;
			}
		}
		public TypifiedText CustomFilterConditionText
		{
			get
			{
				return customFilterConditionText;
			}
			set
			{
				customFilterConditionText = value;
			}
		}
		public TypifiedTextDate ComparisonValue
		{
			get
			{
				return comparisonValue;
			}
			set
			{
				comparisonValue = value;
			}
		}
		public ServiceNowFilterType FilterType
		{
			get
			{
				return filterType;
			}
			set
			{
				filterType = value;
			}
		}
		public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset mds)
		{
			// Only the settings of the active filter type are checked, so the other type's
			// settings may be left empty without errors.
			if (FilterType == ServiceNowFilterType.SimpleFilter)
			{
				ValidationUtil.ValidateRequiredStringProperty(res, SelectedField, "Selected Field", false);
				// IsEmpty and IsNotEmpty take no value, so the value is checked only for the other
				// operators.
				if (RequiresComparisonValue())
				{
					ComparisonValue.ValidateProperties(res, "Condition Value", true, parameters, mds);
				}
			}
			else if (FilterType == ServiceNowFilterType.CustomFilter)
			{
				CustomFilterConditionText.ValidateProperties(res, "Custom Filter", true, parameters, mds);
			}
		}
		public void Read(XElement data)
		{
			SelectedField = XmlUtil.GetXAttributeValue(data, "SelectedField", true, false);
			// Each fallback default matches the value Save leaves out, so an absent attribute
			// reads back as the value that was saved.
			Condition = XmlUtil.GetXAttributeEnumValue(data, "ComparisonOperator", ServiceNowFilterComparisonOperator.Equals);
			FilterOperator = XmlUtil.GetXAttributeEnumValue(data, "FilterOperator", ServiceNowFilterOperator.And);
			FilterType = XmlUtil.GetXAttributeEnumValue(data, "FilterType", ServiceNowFilterType.SimpleFilter);
			CustomFilterConditionText.Read(data.Element("CustomFilterCondition"));
			ComparisonValue.Read(data.Element("ComparisonValue"));
		}
		public XElement Save(string name)
		{
			XElement xElement = new XElement(name, new object[]
			{
				XmlUtil.CreateAttribute("SelectedField", SelectedField),
				CustomFilterConditionText.Save("CustomFilterCondition"),
				ComparisonValue.Save("ComparisonValue")
			});
			// Attributes are added only when they differ from their default, so a filter with
			// Equals, And and SimpleFilter is saved with just SelectedField and the two child
			// elements.
			XmlUtil.AddEnumAttributeIfNotDefault(xElement, "ComparisonOperator", Condition, ServiceNowFilterComparisonOperator.Equals);
			XmlUtil.AddEnumAttributeIfNotDefault(xElement, "FilterOperator", FilterOperator, ServiceNowFilterOperator.And);
			XmlUtil.AddEnumAttributeIfNotDefault(xElement, "FilterType", FilterType, ServiceNowFilterType.SimpleFilter);
			return xElement;
		}
		public ServiceNowFilter Clone()
		{
			// The two text values are cloned, but Fields is assigned as is, so the original and
			// the clone hold the same list.
			return new ServiceNowFilter
			{
				Condition = Condition,
				FilterOperator = FilterOperator,
				Fields = Fields,
				SelectedField = SelectedField,
				CustomFilterConditionText = CustomFilterConditionText.Clone(),
				ComparisonValue = ComparisonValue.Clone(),
				FilterType = FilterType
			};
		}
		/// <summary>
		/// Returns one fragment for this filter, already led by its joiner; any FilterType other
		/// than SimpleFilter or CustomFilter throws.
		/// </summary>
		public string GetQueryPart(ActionBase action)
		{
			return FilterType switch
			{
				ServiceNowFilterType.SimpleFilter => GetSimpleFilterQueryPart(action),
				ServiceNowFilterType.CustomFilter => GetCustomFilterQueryPart(action),
				_ => throw new ArgumentOutOfRangeException(),
			};
		}
		private string GetSimpleFilterQueryPart(ActionBase a)
		{
			// For And, field priority, Equals and value 1 this yields ^priority=1; for Or with
			// IsEmpty it yields ^ORpriorityISEMPTY, because no value is appended.
			string text = GetOperatorPrefix();
			if (ComparisonOperatorSymbols.TryGetValue(Condition, out var value))
			{
				string text2 = value;
				if (!RequiresComparisonValue())
				{
					return text + SelectedField + text2;
				}
				// The value is resolved through the action first, so the checks in SanitizeValue
				// apply to the resolved text.
				string textDateValue = ComparisonValue.GetTextDateValue(a);
				textDateValue = SanitizeValue(textDateValue);
				return text + SelectedField + text2 + textDateValue;
			}
			throw new ArgumentOutOfRangeException("ComparisonOperator");
		}
		private string GetCustomFilterQueryPart(ActionBase a)
		{
			// A null condition text or a blank result gives an empty string with no joiner, so the
			// filter adds nothing to the query.
			string text = CustomFilterConditionText?.GetTextValue(a) ?? string.Empty;
			if (string.IsNullOrWhiteSpace(text))
			{
				return string.Empty;
			}
			return GetOperatorPrefix() + text;
		}
		private string GetOperatorPrefix()
		{
			// None gives no joiner; And uses ^ and Or uses ^OR, the condition separators of
			// ServiceNow encoded queries.
			return FilterOperator switch
			{
				ServiceNowFilterOperator.None => string.Empty,
				ServiceNowFilterOperator.And => "^",
				ServiceNowFilterOperator.Or => "^OR",
				_ => throw new ArgumentOutOfRangeException(),
			};
		}
		/// <summary>
		/// True for every operator except IsEmpty and IsNotEmpty.
		/// </summary>
		private bool RequiresComparisonValue()
		{
			if (Condition != ServiceNowFilterComparisonOperator.IsEmpty)
			{
				return Condition != ServiceNowFilterComparisonOperator.IsNotEmpty;
			}
			return false;
		}
		/// <summary>
		/// Null or empty text becomes empty, leaving a fragment of field and operator only, for
		/// example priority=.
		/// </summary>
		private static string SanitizeValue(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			// A caret inside the value would start a new condition, so such values are rejected
			// rather than passed on.
			if (text.Contains("^"))
			{
				throw new InvalidOperationException("ServiceNow value contains '^', which would alter the query structure.");
			}
			// The prefix check ignores case, so JavaScript: is rejected too; the same word
			// appearing later in the text does not trigger this check.
			if (text.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException("ServiceNow value contains javascript. Dynamic evaluation is not supported.");
			}
			return text;
		}
	}
}
