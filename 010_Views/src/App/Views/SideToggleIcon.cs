/*
 * Draws an icon from two geometries whose roles swap with Side. Left makes the first geometry
 * primary; any other value reverses them, and each assignment redraws through UpdateIcon.
 */
namespace App.Views
{
	using System.Windows.Media;

	internal sealed class SideToggleIcon : IconBase
	{
		private Alignment side;

		private Geometry firstGeometry = Geometry.Parse(StringResources.Get(1620418260));

		private Geometry secondGeometry = Geometry.Parse(StringResources.Get(1620418303));

		public SideToggleIcon()
		{
			// Set through the property so the geometries are assigned and drawn at construction.
			this.Side = Alignment.Left;
		}

		public Alignment Side
		{
			get
			{
				return this.side;
			}

			set
			{
				this.side = value;

				if (this.side == Alignment.Left)
				{
					this.PrimaryGeometry = this.firstGeometry;
					this.SecondaryGeometry = this.secondGeometry;
				}
				else
				{
					this.PrimaryGeometry = this.secondGeometry;
					this.SecondaryGeometry = this.firstGeometry;
				}

				this.UpdateIcon();
			}
		}
	}
}
