/*
 * Wraps a single ActionItemControl that the constructor creates and sets as its Content. Every
 * accessor forwards to that inner control, so the displayed state lives there rather than on the
 * container. The container itself supplies only the template, focus style and content alignment,
 * and uses its Tag as its text.
 */
namespace Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Container that hosts an action item control and exposes its settings.
    /// </summary>
    internal sealed class ThumbnailItemControl : ItemContainerBase
    {
        /// <summary>
        /// Readonly and set once in the constructor, so every forwarding member targets the same
        /// inner control.
        /// </summary>
        private readonly ActionItemControl item;

        public ThumbnailItemControl()
        {
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = VerticalAlignment.Stretch;

            this.item = new ActionItemControl();

            this.Content = this.item;
            // FindResource throws if either resource key cannot be found from this element.
            this.Template = (ControlTemplate)this.FindResource("ControlTemplateImageThumbnail1");
            this.FocusVisualStyle = (Style)this.FindResource("FocusVisualStyle1");
        }

        public void SetCaption(string caption)
        {
            this.item.SetCaption(caption);
        }

        public ImageSource Image
        {
            get { return this.item.Image; }
            set { this.item.Image = value; }
        }

        public double GetSpacing()
        {
            return this.item.GetSpacing();
        }

        public void SetSpacing(double spacing)
        {
            this.item.SetSpacing(spacing);
        }

        public double GetPadding()
        {
            return this.item.GetPadding();
        }

        public void SetPadding(double padding)
        {
            this.item.SetPadding(padding);
        }

        public ImageSource GetIcon()
        {
            return this.item.GetIcon();
        }

        public void SetIcon(ImageSource icon)
        {
            this.item.SetIcon(icon);
        }

        public string GetLabel()
        {
            return this.item.GetLabel();
        }

        public void SetLabel(string label)
        {
            this.item.SetLabel(label);
        }

        /// <summary>
        /// Exposed as a property, although the inner control offers a GetIndex and SetIndex method
        /// pair.
        /// </summary>
        public int Index
        {
            get { return this.item.GetIndex(); }
            set { this.item.SetIndex(value); }
        }

        public bool IsActive()
        {
            return this.item.IsActive();
        }

        public void SetActive(bool active)
        {
            this.item.SetActive(active);
        }

        public Thickness GetMargin()
        {
            // Reads the inner item's Margin, not this container's own Margin, so setting one does
            // not change the other.
            return this.item.Margin;
        }

        public void SetMargin(Thickness margin)
        {
            this.item.Margin = margin;
        }

        public override string ToString()
        {
            // Returns the Tag's text when a Tag is set, otherwise the base control's string.
            if (this.Tag != null)
            {
                return this.Tag.ToString();
            }

            return base.ToString();
        }
    }
}
