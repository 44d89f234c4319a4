/*
 * Provides a combo box whose items can show a 16 by 16 image beside text and whose entries can be
 * grouped under bold headers. SetBindings stores the text and image paths and rebuilds the item
 * template. It clears the template unless both paths are set. AddGrouping and RemoveGrouping pair
 * the helper's grouping of the items with adding or clearing group styles. The auto-apply, toggle
 * background and item padding setters store their value and then call ApplyTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace App
{

	internal class GroupedComboBox : ComboBox
	{

		/// <summary>
		/// Read by BuildItemTree; both are set together through SetBindings.
		/// </summary>
		protected string TextBinding = string.Empty;
		protected string ImageBinding = string.Empty;
		private ToggleButton toggleButton;
		/// <summary>
		/// Starts true and changes only through SetAutoApply.
		/// </summary>
		private bool autoApply = true;
		private Brush toggleBackground;
		private Thickness? itemPadding;

		public GroupedComboBox()
		{
			Style = (Style)FindResource("ButtonStyle_ComboBoxFilter");
			ItemsPanel = (ItemsPanelTemplate)FindResource("ItemsPanelTemplate_ComboBoxFilter");
		}

		
		public void SetBindings(string textBinding, string imageBinding)
		{
			TextBinding = textBinding;
			ImageBinding = imageBinding;
			BuildItemTemplate();
		}
		
		public void AddGrouping(string propertyName)
		{
			WpfUtil.AddGroupingToItemsControl(this, propertyName);
			// Each call adds one group style whose header is a bold text block bound to the Header
			// path of the group's data context.
			GroupStyle.Add(CreateGroupStyle());
		}
		
		public void RemoveGrouping()
		{
			WpfUtil.RemoveGroupingsFromItemsControl(this);
			// Clears the group styles together with the grouping, so no header template is left
			// behind.
			GroupStyle.Clear();
		}

		
		public bool BindCommand(string message, System.Action action)
		{
			return ValidationHelper.ValidateComboBox(this, message, action);
		}
		
		public void ClearItems()
		{
			Items.Clear();
		}


		private GroupStyle CreateGroupStyle()
		{
			GroupStyle groupStyle = new GroupStyle();

			DataTemplate headerTemplate = new DataTemplate();
			// Padding of 1 on every side of the header text.
			FrameworkElementFactory header = CreateHeaderElement("Header", 1);
			headerTemplate.VisualTree = header;

			groupStyle.HeaderTemplate = headerTemplate;
			return groupStyle;
		}

		private FrameworkElementFactory CreateHeaderElement(string bindingPath, int padding)
		{
			FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
			textBlock.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
			textBlock.SetValue(TextBlock.PaddingProperty, new Thickness(padding));
			textBlock.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

			Binding binding = new Binding(bindingPath);
			textBlock.SetBinding(TextBlock.TextProperty, binding);

			return textBlock;
		}



		private DataTemplate BuildItemTemplate()
		{
			DataTemplate template = new DataTemplate();

			FrameworkElementFactory itemTree = BuildItemTree();
			if (itemTree == null)
			{
				// A null tree clears ItemTemplate instead of leaving a template with no visual
				// tree, so items fall back to their default display.
				ItemTemplate = null;
				return null;
			}
			template.VisualTree = itemTree;

			ItemTemplate = template;
			return template;
		}

		/// <summary>
		/// Returns null when either the image or the text path is empty, which leaves the items to
		/// the default rendering; both paths must be set for the icon-and-text layout.
		/// </summary>
		protected virtual FrameworkElementFactory BuildItemTree()
		{
			if ((string.IsNullOrEmpty(ImageBinding)) || (string.IsNullOrEmpty(TextBinding)))
			{
				return null;
			}


			FrameworkElementFactory panel = CreateStackPanel();

			// The image comes first and is fixed at 16 by 16, so the text lines up across rows.
			panel.AppendChild(CreateImageElement(ImageBinding, 16, 16));
			panel.AppendChild(CreateTextElement(TextBinding));

			return panel;
		}

		protected FrameworkElementFactory CreateTextElement(string bindingPath)
		{
			FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
			textBlock.SetValue(FrameworkElement.NameProperty, "Text");
			textBlock.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

			if (!string.IsNullOrEmpty(bindingPath))
			{
				Binding binding = new Binding(bindingPath);
				textBlock.SetBinding(TextBlock.TextProperty, binding);
			}

			return textBlock;
		}

		protected FrameworkElementFactory CreateImageElement(string bindingPath, double width, double height)
		{
			FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
			image.SetValue(FrameworkElement.NameProperty, "Icon");
			image.SetValue(FrameworkElement.FocusableProperty, false);
			// Margin of 3 on the left and right only, keeping the image flush with the row's top
			// and bottom.
			image.SetValue(FrameworkElement.MarginProperty, new Thickness(3, 0, 3, 0));
			image.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			image.SetValue(FrameworkElement.WidthProperty, width);
			image.SetValue(FrameworkElement.HeightProperty, height);

			if (!string.IsNullOrEmpty(bindingPath))
			{
				Binding binding = new Binding(bindingPath);
				image.SetBinding(Image.SourceProperty, binding);
			}

			return image;
		}


		protected FrameworkElementFactory CreateStackPanel()
		{
			FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
			panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			return panel;
		}


		public bool GetAutoApply()
		{
			return autoApply;
		}

		public void SetAutoApply(bool value)
		{
			autoApply = value;
			ApplyTemplate();
		}

		public Brush GetToggleBackground()
		{
			return toggleBackground;
		}

		public void SetToggleBackground(Brush value)
		{
			toggleBackground = value;
			ApplyTemplate();

			// Copies the brush only when both the toggle button and the brush are set; a null
			// brush leaves the button's current background.
			if ((toggleButton != null) && (toggleBackground != null))
			{
				toggleButton.Background = toggleBackground;
			}
		}

		public Thickness? GetItemPadding()
		{
			return itemPadding;
		}

		public void SetItemPadding(Thickness? value)
		{
			itemPadding = value;
			ApplyTemplate();
		}

	}
}
