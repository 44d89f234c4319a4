/*
 * Compares two filters by value across their seven properties, with a hash code built from the
 * same properties so that equal filters hash alike.
 */
using System.Collections.Generic;
namespace Morph.CSContracts.Actions
{
	public class ServiceNowFilterComparer : IEqualityComparer<ServiceNowFilter>
	{
		public bool Equals(ServiceNowFilter x, ServiceNowFilter y)
		{
			// Reference equality here also covers the case where both are null.
			if (x == y)
			{
				return true;
			}
			if (x == null)
			{
				return false;
			}
			if (y == null)
			{
				return false;
			}
			if (x.GetType() != y.GetType())
			{
				return false;
			}
			// Fields and the two text values use their own Equals; List does not override it, so
			// two Fields lists match only when they are the same instance.
			return x.Condition == y.Condition && x.FilterOperator == y.FilterOperator && object.Equals(x.Fields, y.Fields) && string.Equals(x.SelectedField, y.SelectedField) && object.Equals(x.CustomFilterConditionText, y.CustomFilterConditionText) && object.Equals(x.ComparisonValue, y.ComparisonValue) && x.FilterType == y.FilterType;
		}
		public int GetHashCode(ServiceNowFilter obj)
		{
			// obj must not be null; each property is folded in by multiplying the running hash by
			// 397 and XOR-ing the next value, with null members counting as 0.
			return (((((((((int)obj.Condition * 397) ^ (int)obj.FilterOperator) * 397) ^ ((obj.Fields != null) ? obj.Fields.GetHashCode() : 0)) * 397) ^ ((obj.SelectedField != null) ? obj.SelectedField.GetHashCode() : 0)) * 397 ^ ((obj.CustomFilterConditionText != null) ? obj.CustomFilterConditionText.GetHashCode() : 0)) * 397 ^ ((obj.ComparisonValue != null) ? obj.ComparisonValue.GetHashCode() : 0)) * 397 ^ (int)obj.FilterType;
		}
	}
}
