using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// A button whose image can be expanded and collapsed.
    /// </summary>
    internal sealed class ImagePanel : ActionButton2
    {
        private ImageView imageView;

        /// <summary>
        /// The created view is kept so Expand and Collapse can reach it; both assume the base class
        /// has already called this factory.
        /// </summary>
        protected override Image CreateImageControl()
        {
            imageView = new ImageView();
            return imageView;
        }

        public void Expand()
        {
            imageView.Expand();
        }

        public void Collapse()
        {
            imageView.Collapse();
        }
    }
}
