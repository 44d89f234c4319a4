/*
 * Mutable report page metadata holding an ordering number, an internal name and a display name.
 * Both names start empty.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	public sealed class PowerBiReportPageMetadata
	{
		private int order;

		private string name;

		private string displayName;

		public PowerBiReportPageMetadata()
		{
			this.name = string.Empty;
			this.displayName = string.Empty;
		}

		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			set
			{
				this.displayName = value;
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

		public int Order
		{
			get
			{
				return this.order;
			}
			set
			{
				this.order = value;
			}
		}

		public override string ToString()
		{
			// A display name that is only whitespace falls back to Name; for example, " " shows
			// the page's internal name.
			if (!string.IsNullOrWhiteSpace(this.DisplayName))
			{
				return this.DisplayName;
			}
			return this.Name;
		}
	}
}
