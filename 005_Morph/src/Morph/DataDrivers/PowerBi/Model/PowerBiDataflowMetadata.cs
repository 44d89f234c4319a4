/*
 * Mutable dataflow metadata that holds only a name, which starts as an empty string.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	public sealed class PowerBiDataflowMetadata
	{
		private string name;

		public PowerBiDataflowMetadata()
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
