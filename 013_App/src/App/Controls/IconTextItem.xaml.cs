/*
 * Shows an icon with a primary and a secondary line of text on a draggable button, with getters
 * and setters over the named XAML parts.
 */
using System.Windows;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

internal sealed partial class IconTextItem : DragButton
{
	public IconTextItem()
	{
		this.InitializeComponent();
	}

	/// <summary>
	/// A disabled item shows its icon at 0.3 opacity and uses the disabled brush. The secondary
	/// line then takes the primary's brush, so a brush set earlier through SetSecondaryBrush is
	/// replaced each time the enabled state changes.
	/// </summary>
	private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
	{
		this.iconImage.Opacity = (base.IsEnabled ? 1.0 : 0.3);
		this.primaryText.Foreground = (base.IsEnabled ? EllipsisTextBlock.GetEnabledBrush() : EllipsisTextBlock.GetDisabledBrush());
		this.SetSecondaryBrush(this.primaryText.Foreground);
	}

	public ImageSource Image
	{
		get
		{
			return this.iconImage.Source;
		}
		set
		{
			this.iconImage.Source = value;
		}
	}

	public string GetPrimaryText()
	{
		return this.primaryText.Text;
	}

	public void SetPrimaryText(string text)
	{
		this.primaryText.Text = text;
	}

	public string GetSecondaryText()
	{
		return this.secondaryText.Text;
	}

	public void SetSecondaryText(string text)
	{
		this.secondaryText.Text = text;
	}

	public Brush? GetSecondaryBrush()
	{
		return this.secondaryText.Foreground;
	}

	public void SetSecondaryBrush(Brush? brush)
	{
		this.secondaryText.Foreground = brush;
	}

	public bool IsSecondaryVisible()
	{
		return this.secondaryText.Visibility == Visibility.Visible;
	}

	public void SetSecondaryVisible(bool visible)
	{
		// Shows or hides only the secondary line, through the shared visibility helper.
		WpfUtil.SetVisibility(visible, new UIElement[] { this.secondaryText });
	}

	public void ApplySecondaryVisibility(bool visible)
	{
		WpfUtil.SetVisibility(visible, new UIElement[] { this.secondaryText });
	}
}
