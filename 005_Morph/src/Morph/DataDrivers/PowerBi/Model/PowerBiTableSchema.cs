/*
 * Pairs a table name with a column list. The list starts empty, but the name stays null until set,
 * unlike the descriptor classes whose names start empty.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using Morph.CSContracts;
	using System.Collections.Generic;

	public class PowerBiTableSchema
	{
		private string name;

		private List<PowerBiColumn> columns;

		public PowerBiTableSchema()
		{
			this.columns = new List<PowerBiColumn>();
		}

		public List<PowerBiColumn> Columns
		{
			get
			{
				return this.columns;
			}
			set
			{
				this.columns = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
	}
}
