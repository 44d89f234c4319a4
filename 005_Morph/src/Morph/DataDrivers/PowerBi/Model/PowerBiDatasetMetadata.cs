/*
 * Mutable dataset metadata. The id and name start as empty strings. The two flags, which record
 * whether data can be exported directly and whether the dataset is refreshable, start false until
 * set.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	public sealed class PowerBiDatasetMetadata
	{
		private bool canDirectExportData;

		private bool isRefreshable;

		private string id;

		private string name;

		public PowerBiDatasetMetadata()
		{
			this.id = string.Empty;
			this.name = string.Empty;
		}

		public bool CanDirectExportData
		{
			get
			{
				return this.canDirectExportData;
			}
			set
			{
				this.canDirectExportData = value;
			}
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

		public bool IsRefreshable
		{
			get
			{
				return this.isRefreshable;
			}
			set
			{
				this.isRefreshable = value;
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
