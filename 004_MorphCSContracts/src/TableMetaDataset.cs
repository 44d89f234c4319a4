/*
 * Exposes a table's output as a meta dataset: the table's last action and that action's first
 * output dataset. Both are looked up afresh on each access rather than cached.
 */
using System;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts
{
	public class TableMetaDataset : ModelMetaDataset
	{
		private readonly Table _table;

		public TableMetaDataset(Table table)
		{
			this._table = table;
		} //ctor

		public override Table Table
		{
			get { return _table; }
		} //Table

		public override ActionBase Action
		{
			get
			{
                if (!CollectionUtil.IsListNullOrEmpty(_table.Actions))
				{
					ActionCollection list = _table.Actions;

					return list[list.Count - 1];
				}

				return null;
			} //get
		} //Action

		public override Dataset Dataset
		{
			get
			{
				if (Action != null)
				{
					return Action.FirstOutput.Dataset;
				} //if

				return null;
			} //get

			set
			{
				// Read-only, because the dataset always comes from the table's last action.
				throw new Exception("Cannot set the value of a TableMetaDataset.");
			} //set
		} //Dataset

		public Boolean IsValid
		{
			get { return (Action != null) && (Action.IsOutputValid); }
		} //IsValid
	} //TableMetaDataset
}
