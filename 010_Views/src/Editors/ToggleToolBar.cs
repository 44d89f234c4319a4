/*
 * A toolbar that takes its background from the same resource string id as the text editor control.
 * GetToggleButton looks up a named template part and returns it only if that part is a
 * ToggleButton, otherwise null. The lookup finds nothing before the control's template has been
 * applied.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using Morph.CSContracts;

namespace Editors
{
	internal sealed class ToggleToolBar : ToolBar
	{
		public ToggleToolBar()
		{
			base.Background = (Brush)FindResource(ResourceStrings.GetString(167720407));
		}
		public ToggleButton GetToggleButton()
		{
			var toggleButton = GetTemplateChild(ResourceStrings.GetString(167642909)) as ToggleButton;
			if (toggleButton != null)
			{
				return toggleButton;
			}
			return null;
		}
	}
}
