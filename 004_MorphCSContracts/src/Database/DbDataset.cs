using System;
using System.Collections.Generic;
using Morph.FSContracts;
using Morph.DataServices;
using DatasetModule = Morph.DataServices.DatasetModule;

namespace Morph.CSContracts.Database
{
	/// <summary>
	/// A dataset together with the original names and types of its database columns.
	/// </summary>
	public class DbDataset
	{
		/// <summary>
		/// Underlying Dataset.
		/// </summary>
		private Morph.FSContracts.Dataset dataset;

		/// <summary>
		/// List of original column names and types.
		/// </summary>
		private KeyValuePair<string, DbColumnType>[] initialColumns;
		
		/// <summary>
		/// There must be exactly one original column entry per dataset field. Only the counts are
		/// checked, not the names.
		/// </summary>
		public DbDataset(Morph.FSContracts.Dataset dataset, KeyValuePair<string, DbColumnType>[] columns) {
			// A plain reference test: Dataset defines no == operator.
			if(dataset == null)
				throw new ArgumentNullException(nameof(dataset));
			if(columns == null)
				throw new ArgumentNullException(nameof(columns));
			if(dataset.Fields.Length != columns.Length)
				throw new ArgumentException($"Should have same count of columns as {nameof(dataset)}");
			setDataset(dataset);
			setInitialColumns(columns);
		}

		public Morph.FSContracts.Dataset Dataset => dataset;

		private void setDataset(Morph.FSContracts.Dataset dataset)
		{
			this.dataset = dataset;
		}

		private KeyValuePair<string, DbColumnType>[] getInitialColumns()
		{
			return initialColumns;
		}

		private void setInitialColumns(KeyValuePair<string, DbColumnType>[] value)
		{
			this.initialColumns = value;
		}

		public static DbDataset CreateEmpty()
		{
			// This works only while DatasetModule.empty has no fields, because the constructor
			// rejects any count mismatch.
			return new DbDataset(DatasetModule.empty, new KeyValuePair<string, DbColumnType>[0]);
		}
	}	
}
