using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.Wpf.Common.Utils;

namespace Views
{
	internal sealed class TooltipSlider : Slider
	{
		private Track track;

		public TooltipSlider()
		{
			Style = (Style)FindResource(ResourceStrings.ResolveString(548597569));
		}

		/// <summary>
		/// The track is looked up before the base template handling; until a template is applied it
		/// stays null, so the tooltip getter returns null and the setter does nothing.
		/// </summary>
		public override void OnApplyTemplate()
		{
			track = (Track)GetTemplateChild(ResourceStrings.ResolveString(548597615));
			base.OnApplyTemplate();
		}

		public object GetThumbToolTip()
		{
			return track?.Thumb.ToolTip;
		}

		public void SetThumbToolTip(object value)
		{
			if (track != null)
			{
				track.Thumb.ToolTip = value;
			}
		}
	}
}
