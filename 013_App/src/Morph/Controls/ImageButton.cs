/*
 * Button whose content is a single Image, 16 by 16 by default, with a template loaded from
 * resources. Its image properties pass straight through to that Image. Disabling the button dims
 * the image to 30 percent opacity.
 */
namespace Morph.Controls;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Controls;

internal class ImageButton : DragButton
{
	public ImageButton()
	{
		_image = CreateImage();
		RenderOptions.SetBitmapScalingMode(_image, BitmapScalingMode.HighQuality);
		ImageMargin = 1;
		base.Content = _image;
		base.Template = (ControlTemplate)FindResource(StringTable.aau(-1182740888));
		base.IsEnabledChanged += imageButton_IsEnabledChanged;
	}

	private void imageButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		_image.Opacity = (base.IsEnabled ? 1.0 : 0.3);
	}

	private readonly Image _image;

	/// <summary>
	/// Called from the constructor, so an override runs before the subclass's own constructor body
	/// and cannot rely on its fields.
	/// </summary>
	protected virtual Image CreateImage()
	{
		return ControlFactory.acn(null, 16.0, 16.0);
	}

	public ImageSource Image
	{
		get
		{
			return _image.Source;
		}
		set
		{
			_image.Source = value;
		}
	}

	/// <summary>
	/// Write-only; sets the same margin on all four sides.
	/// </summary>
	public double ImageMargin
	{
		set
		{
			_image.Margin = new Thickness(value);
		}
	}

	public double ImageWidth
	{
		get
		{
			return _image.Width;
		}
		set
		{
			_image.Width = value;
		}
	}

	public double ImageHeight
	{
		get
		{
			return _image.Height;
		}
		set
		{
			_image.Height = value;
		}
	}
}
