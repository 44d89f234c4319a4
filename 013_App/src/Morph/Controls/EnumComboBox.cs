using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using App.Controls;

namespace Morph.Controls;

/// <summary>
/// combobox for <see cref="Enum"/>s
/// </summary>
internal class EnumComboBox : GroupedComboBox
{
	private Type _type;

	/// <summary>
	/// initializes combobox
	/// </summary>
	/// <typeparam name="T">type of <see cref="Enum"/></typeparam>
	/// <param name="excludeValues">values to not show in combobox</param>
	public void Initialize<T>(T[] excludeValues = null) where T : Enum
	{
		// Exclusion compares descriptions, so any enum values that share a description are all
		// hidden together.
		var excludedList = new List<string>();
		if (!CollectionUtil.IsListNullOrEmpty(excludeValues))
		{
			foreach (var exc in excludeValues)
			{
				excludedList.Add(EnumUtil.GetEnumDescription(exc));
			}
		}

		// Items are rebuilt from scratch, which drops any separators inserted earlier.
		Items.Clear();
		foreach (var enumDescription in EnumUtil.GetEnumDescriptions<T>())
		{
			if (!excludedList.Contains(enumDescription))
			{
				Items.Add(enumDescription);
			}
		}
		// The stored type lets SelectedValue turn the chosen description back into an enum value.
		_type = typeof(T);
	}

	/// <summary>
	/// initializes combobox and selects <paramref name="selectedValue"/> in it
	/// </summary>
	/// <typeparam name="T">type of <see cref="Enum"/></typeparam>
	/// <param name="selectedValue">value to select</param>
	/// <param name="excludeValues">values to not show in combobox</param>
	public void Initialize<T>(T selectedValue, T[] excludeValues = null) where T : Enum
	{
		Initialize(excludeValues);
		SelectedValue = selectedValue;
	}

	/// <summary>
	/// initializes combobox to show only values specified in <paramref name="includeValues"/>
	/// </summary>
	/// <typeparam name="T">type of <see cref="Enum"/></typeparam>
	/// <param name="includeValues">only these values will be shown</param>
	public void InitializeInclude<T>(T[] includeValues = null) where T : Enum
	{
		var includedList = new List<string>();
		// A null or empty include list leaves the combobox with no items.
		if (!CollectionUtil.IsListNullOrEmpty(includeValues))
		{
			foreach (var exc in includeValues)
			{
				includedList.Add(EnumUtil.GetEnumDescription(exc));
			}
		}

		Items.Clear();
		foreach (var enumDescription in EnumUtil.GetEnumDescriptions<T>())
		{
			if (includedList.Contains(enumDescription))
			{
				Items.Add(enumDescription);
			}
		}
		_type = typeof(T);
	}

	/// <summary>
	/// initializes combobox to show only values specified in <paramref name="includeValues"/> and selects <paramref name="selectedValue"/> in it
	/// </summary>
	/// <typeparam name="T">type of <see cref="Enum"/></typeparam>
	/// <param name="includeValues">only these values will be shown</param>
	/// <param name="selectedValue">value to select</param>
	public void InitializeInclude<T>(T selectedValue, T[] includeValues = null) where T : Enum
	{
		InitializeInclude(includeValues);
		SelectedValue = selectedValue;
	}

	/// <summary>
	/// inserts separator after item in <paramref name="index"/> position
	/// </summary>
	/// <param name="index">index of position to insert separator after</param>
	public void InsertSeparator(int index)
	{
		// Inserting at index shifts the item that was there down, so the separator lands before
		// the item at that index.
		Items.Insert(index, new Separator());
	}

	/// <summary>
	/// gets or sets selected value. Underlying type of value must be <see cref="Enum"/>
	/// </summary>
	public object SelectedValue
	{
		get
		{
			// Null when nothing is selected or before any Initialize call.
			if (SelectedItem != null && _type != null)
			{
				return EnumUtil.GetEnumFromDescription(SelectedItem.ToString(), _type);
			}
			return null;
		}
		set
		{
			// Selects by description; a value that is not among the items leaves no match for the
			// selection.
			SelectedItem = EnumUtil.GetEnumDescription(value);
		}
	}

	/// <summary>
	/// gets selected value as enum. Returns default instance of the type when nothing is selected
	/// </summary>
	public T SelectedEnumValue<T>() where T : Enum
	{
		// Returns default(T), the enum member whose value is zero, which cannot be told apart from
		// a real selection of that member.
		if (SelectedValue == null)
		{
			return default;
		}
		return (T)SelectedValue;
	}
}
