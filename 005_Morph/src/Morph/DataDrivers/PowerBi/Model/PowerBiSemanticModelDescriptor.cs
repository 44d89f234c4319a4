/*
 * Root of a semantic model description, holding an id, a name and a list of table descriptors. All
 * three are non-null after construction, but the setters accept any value, including null.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using System.Collections.Generic;

	public class PowerBiSemanticModelDescriptor
	{
		private string id;

		private string name;

		private List<PowerBiTableDescriptor> tables;

		public PowerBiSemanticModelDescriptor()
		{
			this.id = string.Empty;
			this.name = string.Empty;
			this.tables = new List<PowerBiTableDescriptor>();
		}

		public string Id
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

		public List<PowerBiTableDescriptor> Tables
		{
			get
			{
				return this.tables;
			}
			set
			{
				this.tables = value;
			}
		}
	}
}
