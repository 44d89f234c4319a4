/*
 * Builds a ComboBox whose items can show a 16x16 image beside a text label and can be grouped
 * under bold headers, with the visual trees built in code rather than XAML. Member paths set
 * through SetMemberPaths drive item template creation, while EnableGrouping and DisableGrouping
 * add or remove grouping and header styles. The ShowBorder and ContentMargin properties store
 * their values in fields, and OnApplyTemplate pushes those values onto named parts of the control
 * template.
 */
using System;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Image = System.Windows.Controls.Image;

namespace App
{
    class GroupedComboBox : ComboBox
    {        

        #region Members

        // When true, show the combobox border.
        private bool showBorder = true;

        // Spacing around the displayed content.
        private Thickness? contentMargin = null;

        // Each item will have an image and text label
        protected string TextMemberPath = string.Empty;
        protected string ImageMemberPath = string.Empty;

        #endregion

        #region Constructors

        public GroupedComboBox()
            : base()
        {
            // FindResource throws when a key is missing, so construction fails unless these style
            // and panel resources can be reached from this element.
            Style = (Style)FindResource(ResourceStrings.ewf(1471774603));
            ItemsPanel = (ItemsPanelTemplate)FindResource(ResourceStrings.ewf(1471774688));
        }

        #endregion

        #region DataTemplates

        /// <summary>
        /// The first argument becomes the text binding path and the second the image binding path.
        /// The template is rebuilt at once, and it is cleared to null if either path is empty.
        /// </summary>
        public void SetMemberPaths(string sAttributeName, string sValueName)
        {
            TextMemberPath = sAttributeName;
            ImageMemberPath = sValueName;

            CreateItemTemplate();
        }



        #endregion

        #region Templates

        // Template display for this control is created manually versus using XAML.

        public override void OnApplyTemplate()
        {
            // GetTemplateChild returns null before a template is applied or when no part has that
            // name, so each part is null-checked.
            ToggleButton tb = (ToggleButton)GetTemplateChild(ResourceStrings.ewf(1471774656));

            if (tb != null)
            {
                // The thickness is uniform: 1 on all four sides when the border is shown,
                // otherwise 0.
                tb.BorderThickness = new Thickness(showBorder ? 1 : 0);
            }

            // A margin reaches the presenter only when it is non-null, so assigning null does
            // nothing to the presenter.
            if (contentMargin != null)
            {
                ContentPresenter contentPresenter = (ContentPresenter)GetTemplateChild(ResourceStrings.ewf(1471774680));

                if (contentPresenter != null)
                {
                    contentPresenter.Margin = contentMargin.Value;
                }
            }

            base.OnApplyTemplate();
        }

        #endregion

        #region Grouping

        public void EnableGrouping(string sAttributeName)
        {
            // Add grouping by the given attribute name.
            WpfUtil.AddGroupingToItemsControl(this, sAttributeName);
            // Each call appends another GroupStyle, so calling this twice leaves two header styles
            // in the collection.
            GroupStyle.Add(CreateGroupStyle());
        }

        public void DisableGrouping()
        {
            // Remove the grouping formatting.
            WpfUtil.RemoveGroupingsFromItemsControl(this);
            // Clears every GroupStyle in the collection, including any added outside
            // EnableGrouping.
            GroupStyle.Clear();
        }      

        // Creates a header in Bold for each data grouping.
        private GroupStyle CreateGroupStyle()
        {
            GroupStyle groupStyle = new GroupStyle();

            DataTemplate dataTemplate = new DataTemplate();

            // The header is a bold TextBlock bound to a resource-supplied path, with a padding of
            // 1.
            FrameworkElementFactory fef = CreateGroupHeaderElement(ResourceStrings.ewf(1471685970), 1);
            dataTemplate.VisualTree = fef;

            groupStyle.HeaderTemplate = dataTemplate;

            return groupStyle;
        }

        private FrameworkElementFactory CreateGroupHeaderElement(string sBindingString, int padding)
        {
            FrameworkElementFactory fefTextBlock = new FrameworkElementFactory(typeof(TextBlock));

            fefTextBlock.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            // A single value gives uniform padding, so 1 means 1 unit on the left, top, right and
            // bottom.
            fefTextBlock.SetValue(TextBlock.PaddingProperty, new Thickness(padding));
            fefTextBlock.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);

            Binding bindName = new Binding(sBindingString);

            fefTextBlock.SetBinding(TextBlock.TextProperty, bindName);

            return fefTextBlock;
        }

        #endregion

        #region Item Template

        // Item Template is manually generated.

        private DataTemplate CreateItemTemplate()
        {
            // Assigns ItemTemplate as a side effect and also returns it.
            DataTemplate dtEntry = new DataTemplate();

            FrameworkElementFactory fefFactory = CreateItemElement();
            if (fefFactory == null)
            {
                ItemTemplate = null;
                return null;
            }

            dtEntry.VisualTree = fefFactory;

            ItemTemplate = dtEntry;

            return dtEntry;
        }

        /// <summary>
        /// Subclasses can override this to supply a different item tree. A null result clears
        /// ItemTemplate.
        /// </summary>
        protected virtual FrameworkElementFactory CreateItemElement()
        {
            // Both paths must be set; otherwise this returns null and no item template is set, so
            // the items use the default rendering.
            if (!String.IsNullOrEmpty(ImageMemberPath) && !String.IsNullOrEmpty(TextMemberPath))
            {
                // Top level element container.
                FrameworkElementFactory fefStackPanel = CreateStackPanel();

                // First child element - Image
                fefStackPanel.AppendChild(CreateImageElement(ImageMemberPath, 16, 16));

                // Second child element - TextBlock
                fefStackPanel.AppendChild(CreateTextElement(TextMemberPath));

                return fefStackPanel;
            }

            return null;
        }


        // TextBlock creation

        protected FrameworkElementFactory CreateTextElement(string sValue)
        {
            FrameworkElementFactory fefTextBlock = new FrameworkElementFactory(typeof(TextBlock));

            fefTextBlock.SetValue(TextBlock.NameProperty, ResourceStrings.ewf(1471774515));
            fefTextBlock.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);

            // With an empty path the TextBlock is still created, but it has no Text binding.
            if (!String.IsNullOrEmpty(sValue))
            {
                Binding bindName = new Binding(sValue);

                fefTextBlock.SetBinding(TextBlock.TextProperty, bindName);
            }

            return fefTextBlock;
        }

        // Image creation

        protected FrameworkElementFactory CreateImageElement(string sName, double p_width, double p_height)
        {
            FrameworkElementFactory fefImage = new FrameworkElementFactory(typeof(Image));

            fefImage.SetValue(Image.NameProperty, ResourceStrings.ewf(1471774467));
            // The image cannot take keyboard focus. It has 3 units of space on its left and right
            // and none above or below.
            fefImage.SetValue(FocusableProperty, false);
            fefImage.SetValue(MarginProperty, new Thickness(3, 0, 3, 0));
            fefImage.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            fefImage.SetValue(WidthProperty, (double)p_width);
            fefImage.SetValue(HeightProperty, (double)p_height);

            // With an empty path the image gets no Source binding and so shows nothing.
            if (!String.IsNullOrEmpty(sName))
            {
                Binding bindSource = new Binding(sName);
                fefImage.SetBinding(Image.SourceProperty, bindSource);
            }

            return fefImage;
        }

        // StackPanel creation
        protected FrameworkElementFactory CreateStackPanel()
        {
            FrameworkElementFactory fefStackPanel = new FrameworkElementFactory(typeof(StackPanel));

            // A horizontal orientation places the children side by side in the order they are
            // appended.
            fefStackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            return fefStackPanel;
        }

        #endregion

        #region Public Properties

        public bool ShowBorder
        {
            get { return showBorder; }
            set
            {
                showBorder = value;
                // ApplyTemplate returns true only when it builds the visual tree during this call,
                // and in that case OnApplyTemplate has already run. When it returns false,
                // OnApplyTemplate is called directly so the new value still reaches an existing
                // template.
                if (!ApplyTemplate())
                {
                    OnApplyTemplate();
                }
            }
        }

        public Thickness? ContentMargin
        {
            get { return contentMargin; }
            set
            {
                contentMargin = value;
                // This uses the same pattern as ShowBorder, so a margin change reaches an already
                // applied template.
                if (!ApplyTemplate())
                {
                    OnApplyTemplate();
                }
            }
        }

        #endregion

         public bool TryRunAction(string sKey, Action oHandler)
      {
         // Passes this control, the key and the handler to ElementHelpers.kfv and returns its
         // boolean result unchanged.
         bool bFound = ElementHelpers.kfv(
            this, 
            sKey, 
            oHandler);

         return bFound;
      }
    }
}
