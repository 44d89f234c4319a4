/*
 * Takes a snapshot of a dataset's field metadata. It clones each field's MetaColumn once at
 * construction and keeps the clones in field order for lookup by index, and in a map for lookup by
 * field name. The other methods project or test those clones.
 */
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using ColumnFormat = Morph.FSContracts.ColumnFormat;
using Morph.DataDrivers.Hibc;


/// <summary>
/// Metacolumn data (aggregating class)
/// </summary>
internal sealed class ColumnMetaCollection {
	private readonly MetaColumn[] columns;
	private readonly Dictionary<string,MetaColumn> columnsByName;
	/// <summary>
	/// The array and the map share the same clone instances, so both indexers return one object per
	/// field. A repeated field name makes Dictionary.Add throw ArgumentException.
	/// </summary>
	public ColumnMetaCollection(
		Dataset step) {
		var fields = step.Fields;
		var n = fields.Length;
		columns = new MetaColumn[n];
		columnsByName = new Dictionary<string, MetaColumn>(n);
		for (var i = 0; i < n; i++) {
			var item = fields[i];
			var metaColumn = item.MetaColumn.Clone();
			columns[i] = metaColumn;
			columnsByName.Add(item.Name, metaColumn);
		} 
	}
	public int GetCount() {
		return columns.Length;
	}
	public MetaColumn this[int index] {
		get {
			return columns[index]; 
		}
	}
	/// <summary>
	/// An unknown name throws KeyNotFoundException rather than returning null.
	/// </summary>
	public MetaColumn this[string name] {
		get {
			return columnsByName[name]; 
		}
	}
	public int[] GetWidths() {
		return Array.ConvertAll(columns, c => c.Width);
	}
	public ColumnFormat[] GetFormats() {
		return Array.ConvertAll(columns, c => c.Format); 
	}
	

	public T[] Convert<T>(
		Converter<MetaColumn, T> descriptor) {
		return Array.ConvertAll(columns, i => descriptor(i));
	}
	

	/// <summary>
	/// This check and the two below it return false for a dataset with no fields.
	/// </summary>
	public bool HasDateColumn() {
		return Array.Exists(
			this.columns, 
			a => ContractsUtil.IsDateColumnFormat(a.Format)); 
	}
	public bool HasDateOnlyColumn() {
		return Array.Exists(
			this.columns, 
			i => ContractsUtil.IsDateWithoutTimeColumnFormat(i.Format));
	}
	public bool HasDateTimeColumn() {
		return Array.Exists(
			this.columns, 
			i => ContractsUtil.IsDateWithTimeColumnFormat(i.Format));
	}
}
