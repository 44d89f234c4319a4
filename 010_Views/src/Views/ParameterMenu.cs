/*
 * A menu item whose icon is built from an image source and sized to it. The icon dims to 30%
 * opacity while the item is disabled, and the header can have its mnemonic removed.
 */
using Morph.CSContracts.Util;
using System.Windows.Controls;

namespace Views
{
	internal sealed class ParameterMenu : MenuItem
	{
		public ParameterMenu()
		{
			this.IsEnabledChanged += (s, e) =>
			{
				if (Icon != null)
					((Image)Icon).Opacity = this.IsEnabled ? 1.0 : 0.3;
			};
		}

		public System.Windows.Media.ImageSource HeaderImageSource
		{
			get => Icon == null ? null : ((Image)Icon).Source;
			set
			{
				if (value != null)
					Icon = new Image { Source = value, Width = value.Width, Height = value.Height };
				else
					Icon = null;
			}
		}

		public void SetHeader(string baseName, bool withMnemonic)
		{
			if (!withMnemonic)
				Header = WpfUtil.RemoveMnemonic(baseName);
			else
				Header = baseName;
		}
	}
}
