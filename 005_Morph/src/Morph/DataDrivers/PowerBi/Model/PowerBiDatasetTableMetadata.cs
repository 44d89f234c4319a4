/*
 * Mutable dataset table metadata with a single name that starts as an empty string.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	public sealed class PowerBiDatasetTableMetadata
	{
		private string name;

		public PowerBiDatasetTableMetadata()
		{
			this.name = string.Empty;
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
