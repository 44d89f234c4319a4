namespace Views
{
	/// <summary>
	/// Icon presenting the type of an asset in the UI
	/// </summary>
	internal sealed class AssetTypeIcon : AnimatedImage
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public AssetTypeIcon()
		{
			Width = 16d;
			// The four frames are kept in the order added; the default frame is shown when no
			// frame is chosen.
			Height = 16d;

			GetFrames().Add(ResourceLoader.GetImage("AssetTypeFrame1"));
			GetFrames().Add(ResourceLoader.GetImage("AssetTypeFrame2"));
			GetFrames().Add(ResourceLoader.GetImage("AssetTypeFrame3"));
			GetFrames().Add(ResourceLoader.GetImage("AssetTypeFrame4"));

			SetDefaultFrame(ResourceLoader.GetImage("AssetType"));
		}
	}
}
