/*
 * One table of a semantic model: a numeric id, a name that starts empty, and a column list created
 * empty. The caller fills that list and can replace it through the setter.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using System.Collections.Generic;

	public class PowerBiTableDescriptor
	{
		private int id;

		private string name;

		private List<PowerBiColumnDescriptor> columns;

		public PowerBiTableDescriptor()
		{
			this.name = string.Empty;
			this.columns = new List<PowerBiColumnDescriptor>();
		}

		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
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

		public List<PowerBiColumnDescriptor> Columns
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
	}
}
