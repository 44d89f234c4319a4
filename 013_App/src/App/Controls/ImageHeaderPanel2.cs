using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Controls;

#region ImageHeaderPanel2
internal sealed class ImageHeaderPanel2 : ImageTextControl
{
	public ImageHeaderPanel2()
	{
		this.ContentBorder.Background = (System.Windows.Media.Brush)this.FindResource(ResourceStrings.Get(-1182742203));
		this.ContentBorder.BorderBrush = (System.Windows.Media.Brush)this.FindResource(ResourceStrings.Get(-1182742177));
		this.ContentBorder.BorderThickness = new Thickness(1);
		this.ContentBorder.Padding = new Thickness(5);
		this.Image = IconLoader.GetImage(ResourceStrings.Get(-1182736765));
	}
}
#endregion
