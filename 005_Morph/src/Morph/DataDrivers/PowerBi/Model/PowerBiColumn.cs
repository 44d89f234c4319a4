/*
 * Mutable pair of a name and a Power BI type. The parameterless constructor leaves the name null
 * and the type at the enum's default value.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using Morph.CSContracts;

	public class PowerBiColumn
	{
		private string name;

		private PowerBiColumnType columnType;

		public PowerBiColumn(string name, PowerBiColumnType powerBiColumnType)
		{
			this.Name = name;
			this.ColumnType = powerBiColumnType;
		}

		public PowerBiColumn()
		{
		}

		public PowerBiColumnType ColumnType
		{
			get
			{
				return this.columnType;
			}
			set
			{
				this.columnType = value;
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
