using System.Windows.Controls;

namespace Views
{

	/// <summary>
	/// Label whose icon can be animated.
	/// </summary>
	internal sealed class AnimatedIconLabel : IconLabel
	{
		private AssetTypeIcon icon;

		public AnimatedIconLabel()
		{
		}

		protected override Image CreateIcon()
		{
			// The created icon is kept so the animation calls can reach it; before CreateIcon
			// runs it is null.
			icon = new AssetTypeIcon();
			return icon;
		}

		public void StartTool()
		{
			icon.StartAnimation();
		}

		public void StopTool()
		{
			icon.StopAnimation();
		}
	}
}
