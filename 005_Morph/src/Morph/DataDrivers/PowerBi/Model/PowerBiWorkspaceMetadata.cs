/*
 * Mutable workspace metadata with a Guid id that starts as Guid.Empty and a name that starts as an
 * empty string.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using System;

	public sealed class PowerBiWorkspaceMetadata
	{
		private string name;

		private Guid id;

		public PowerBiWorkspaceMetadata()
		{
			this.name = string.Empty;
			this.id = Guid.Empty;
		}

		public Guid Id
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
	}
}
