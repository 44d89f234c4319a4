using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace App.Views
{
    /// <summary>
    /// A standard <see cref="ToolBar"/> with a background taken from the resources.
    /// </summary>
    internal sealed class ToggleToolBar : ToolBar
    {
        #region Public Methods

        public ToggleToolBar()
        {
            // FindResource throws if the key is missing, so construction fails without that brush
            // resource.
            Background = (Brush)FindResource(StringResources.Get(1620361212));
        }

        /// <summary>
        /// Gets the "more actions" button if it exists.
        /// Overflow is an internal class, so not returning true type.
        /// </summary>
        public ToggleButton GetToggleButton()
        {
            // This is null before the template is applied, or when the template has no part of
            // that name.
            ToggleButton overflow = GetTemplateChild(StringResources.Get(1620426447)) as ToggleButton;

            if (overflow != null)
            {
                return overflow;
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
