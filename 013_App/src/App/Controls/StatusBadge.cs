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

#region StatusBadge

internal sealed partial class StatusBadge : UserControl
{
	private bool _isActive;

	public StatusBadge()
	{
		this.InitializeComponent();
		this.IsActive = false;
		// Hides the content while its width is not below the badge width, keeping it collapsed
		// when there is too little room.
		this.SizeChanged += (e, o) =>
		{
			WpfUtil.SetVisibility(this.container.ActualWidth < o.NewSize.Width, new[] { this.container });
		};
	}

	public string GetLabelText()
	{
		return this.label.Text;
	}

	public void SetLabelText(string val)
	{
		this.label.Text = val;
	}

	public System.Windows.Media.ImageSource Image
	{
		get => this.icon.Source;
		set
		{
			this.icon.Source = value;
			WpfUtil.SetVisibility(this.icon.Source != null, new[] { this.icon });
		}
	}

	public bool IsActive
	{
		get => this._isActive;
		set
		{
			this._isActive = value;
			// These resource keys must exist, or FindResource throws. That includes the call from
			// the constructor.
			this.Background = (System.Windows.Media.Brush)this.FindResource(this.IsActive ? "ControlHeaderItem.Background.Active" : "ControlHeaderItem.Background");
		}
	}
}

#endregion
